/*
 * Wraps EF Core entities in small model classes built on ModelBase<T>, which holds one entity, can
 * query that entity's set and can insert or save it. Derived models add pass-through properties or
 * single operations such as numbering an order or pricing an estimate. Only GetEntities opens a
 * context of its own and keeps it until Dispose; Save, SetConfirmationNumber and GetPrice work on
 * the context the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.DatabaseContextManager;
using Microsoft.EntityFrameworkCore;

namespace ERP.Core.Models;

public class ModelBase<T> : IDisposable where T : class
{
    /// <summary>
    /// Created on the first GetEntities call and reused after that, so the entities it returns stay
    /// tracked and can lazy-load until Dispose.
    /// </summary>
    private ErpDatabaseContainer _dbContext;

    public ModelBase()
    {
    }

    public ModelBase(T entity)
    {
        Entity = entity;
    }

    public T Entity { get; set; }

    /// <summary>
    /// Each include is a navigation path string and is applied before the filter; the predicate is
    /// translated to SQL, so it can use only members EF Core can translate.
    /// </summary>
    public List<T> GetEntities(Expression<Func<T, bool>> predicate, List<string> includes)
    {
        _dbContext ??= new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);
        IQueryable<T> query = _dbContext.Set<T>();
        foreach (var include in includes)
        {
            query = query.Include(include);
        }
        return query.Where(predicate).ToList();
    }

    public T Save(ErpDatabaseContainer dbContext)
    {
        // An entity this context does not track is added as new; a tracked one keeps its state, so
        // SaveChanges writes its changes together with every other pending change in the context.
        if (dbContext.Entry(Entity).State == EntityState.Detached)
        {
            dbContext.Add(Entity);
        }
        try
        {
            dbContext.SaveChanges();
            return Entity;
        }
        catch (DbUpdateException)
        {
            // A failed update returns null instead of throwing, and the caller's context still
            // holds the unsaved changes.
            return null;
        }
    }

    public void Dispose() => _dbContext?.Dispose();
}

public class BomModel : ModelBase<Bom>
{
    public BomModel(Bom entity) : base(entity)
    {
    }

    public int? CustomerId { get => Entity.CustomerId; set => Entity.CustomerId = value; }
    public int? RequestQualityId { get => Entity.RequestQualityId; set => Entity.RequestQualityId = value; }
    public int? ProductionQualityId { get => Entity.ProductionQualityId; set => Entity.ProductionQualityId = value; }
}

public class OrderModel : ModelBase<Order>
{
    public OrderModel(Order entity) : base(entity)
    {
    }

    public ObservableCollection<SalesOrderRowModel> ConfirmationSalesOrderRowModels { get; set; }

    public void SetConfirmationNumber(ErpDatabaseContainer dbContext)
    {
        if (Entity.ConfirmationNumber == null)
        {
            // Runs only while the order has no number. Example: if the highest stored number is
            // 41, this order gets 42; if no order has a number, Max yields null and the order gets
            // 1.
            Entity.ConfirmationNumber = (dbContext.Orders.Max(x => x.ConfirmationNumber) ?? 0) + 1;
            dbContext.SaveChanges();
        }
    }
}

public class SalesOrderRowModel : ModelBase<SalesOrderRow>
{
    public SalesOrderRowModel(SalesOrderRow entity) : base(entity)
    {
    }
}

public class PdfTemplateModel : ModelBase<PdfTemplate>
{
    public PdfTemplateModel()
    {
    }

    public PdfTemplateModel(PdfTemplate entity) : base(entity)
    {
    }
}

public class CustomerModel : ModelBase<Customer>
{
    public CustomerModel(Customer entity) : base(entity)
    {
    }
}

public class QuoteModel : ModelBase<Quote>
{
    public QuoteModel(Quote entity) : base(entity)
    {
    }

    public QuoteModel(int id, ErpDatabaseContainer dbContext) : base(dbContext.Quotes.Find(id))
    {
    }

    public int CustomerId { get => Entity.CustomerId; set => Entity.CustomerId = value; }
    public DateTime Date { get => Entity.Date; set => Entity.Date = value; }
    public bool ShouldPrintQuality { get; set; }
}

public class DynaOutboundProductTransactionModel : ModelBase<ProductTransaction>
{
    public DynaOutboundProductTransactionModel(ProductTransaction entity) : base(entity)
    {
    }
}

public class EstimateModel : ModelBase<Estimate>
{
    public EstimateModel(Estimate entity) : base(entity)
    {
    }

    public static IEnumerable<decimal> GetVaSummary(EstimateModel estimate) => estimate.Entity.EstimateDetails.Select(x => x.Amount);

    /// <summary>
    /// Needs Params, which CreateEstimatesDetails sets, and an existing Cost row. Example: UnitCost
    /// 2.40 with MarkupPercent 25 gives 2.40 × 1.25 = 3.0000, rounded to four decimals.
    /// </summary>
    public decimal GetPrice(ErpDatabaseContainer dbContext) =>
        Math.Round(Entity.Params.UnitCost * (1 + dbContext.Costs.Find(Entity.CostId).MarkupPercent / 100), 4);
}

public class CostModel : ModelBase<Cost>
{
    /// <summary>
    /// Read from configuration on every access; it is 0 when the key is missing.
    /// </summary>
    public static int CostBId => AppSettings.GetValue<int>("Advanced.ComboBoxItemsIds.UsersCosts:B");
}
