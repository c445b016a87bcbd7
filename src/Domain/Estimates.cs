/*
 * Computes sheet sizes, costs and prices for estimates from a Bom. CalculateSheet evaluates a
 * FefcoBox's length and width formulas over the box's inner sizes. EstimatesBuilder derives sheet
 * area and unit cost and fills an estimate's details, and EstimateHub runs these steps for one
 * lot. EstimateManagementHelper saves estimates or flags them as deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ERP.Core.Models;
using ERP.Database;
using ERP.Domain.DatabaseContextManager;
using Microsoft.EntityFrameworkCore;

namespace ERP.Domain.Estimates
{
    public class EstimatesBuilder
    {
        public EstimatesBuilder(Bom bom, List<SummaryStructureDetail> summaryStructureDetails)
        {
            Bom = bom;
            SummaryStructureDetails = summaryStructureDetails;
        }

        public Bom Bom { get; }
        public List<SummaryStructureDetail> SummaryStructureDetails { get; }
        public List<EstimateModel> EstimateModels { get; } = new List<EstimateModel>();

        /// <summary>
        /// Example: 1000 × 800 / 1,000,000 = 0.8.
        /// </summary>
        public decimal SheetArea => (Bom.BomDetail.SheetLength ?? 0) * (Bom.BomDetail.SheetWidth ?? 0) / 1000000;

        /// <summary>
        /// Needs Bom.ProductionQuality. Example: area 0.8, a price of 2.50 and summary costs
        /// summing to 0.50 give 0.8 × 3.00 = 2.40.
        /// </summary>
        public decimal UnitCost => SheetArea * (Bom.ProductionQuality.PricePerSquareMeter + SummaryStructureDetails.Sum(x => x.CostPerSquareMeter));

        public static void CalculateSheet(BomDetail detail, FefcoBox fefcoBox)
        {
            var table = new DataTable();
            table.Columns.Add("L", typeof(decimal));
            table.Columns.Add("W", typeof(decimal));
            table.Columns.Add("H", typeof(decimal));
            // Expression columns compute their values from L, W and H in the same row; a malformed
            // expression throws when the column is added.
            table.Columns.Add("SheetLength", typeof(decimal), fefcoBox.SheetLengthExpression);
            table.Columns.Add("SheetWidth", typeof(decimal), fefcoBox.SheetWidthExpression);
            // Null inputs become DBNull, the formulas then yield DBNull, and the as decimal? casts
            // turn that into null.
            var row = table.Rows.Add(detail.BoxInternalLength, detail.BoxInternalWidth, detail.BoxInternalHeight);
            detail.SheetLength = row["SheetLength"] as decimal?;
            detail.SheetWidth = row["SheetWidth"] as decimal?;
        }

        public void CreateEstimatesDetails(EstimateModel estimate)
        {
            estimate.Entity.Params = this;
            // Replaces any existing details. Example: area 0.8, a cost of 0.25 and a quantity of
            // 1000 give an amount of 200.
            estimate.Entity.EstimateDetails = SummaryStructureDetails
                .Select(x => new EstimateDetail { Name = x.Name, Amount = SheetArea * x.CostPerSquareMeter * estimate.Entity.Quantity })
                .ToList();
        }
    }

    public class EstimateHub
    {
        private readonly Bom _bom;
        private List<SummaryStructureDetail> _summaryStructureDetails;

        public EstimateHub(Bom bom)
        {
            _bom = bom;
        }

        /// <summary>
        /// Must finish before AddLotAsync, which passes the loaded list to the builder for its cost
        /// sums.
        /// </summary>
        public async Task Initialize()
        {
            using var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);
            _summaryStructureDetails = await dbContext.SummaryStructureDetails.OrderBy(x => x.Id).ToListAsync();
        }

        public Task<Estimate> AddLotAsync(int quantity, DateTime date, int customerId, int? destinationId, int costTypeId)
        {
            var detail = _bom?.BomDetail;
            // Returns a null result instead of throwing when the Bom lacks a FefcoBox, a
            // production quality or any inner size.
            if (_bom?.FefcoBox == null || _bom.ProductionQuality == null || detail?.BoxInternalLength == null || detail.BoxInternalWidth == null || detail.BoxInternalHeight == null)
            {
                return Task.FromResult<Estimate>(null);
            }

            var builder = new EstimatesBuilder(_bom, _summaryStructureDetails);
            // Writes the computed sheet sizes back into the Bom's own BomDetail.
            EstimatesBuilder.CalculateSheet(detail, _bom.FefcoBox);
            var estimate = new EstimateModel(new Estimate
            {
                BomId = _bom.Id,
                Date = date,
                Quantity = quantity,
                CustomerId = customerId,
                DestinationId = destinationId,
                CostId = costTypeId
            });
            builder.EstimateModels.Add(estimate);
            builder.CreateEstimatesDetails(estimate);
            // The estimate is not saved here; this context is used only to look up the Cost row
            // for costTypeId.
            using var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);
            estimate.Entity.Price = estimate.GetPrice(dbContext);
            return Task.FromResult(estimate.Entity);
        }
    }
}

namespace ERP.Domain.Estimates.Classes
{
    public static class EstimateHelper
    {
        /// <summary>
        /// Navigation names for GetEntities, so a Bom query loads the two navigations that
        /// AddLotAsync checks.
        /// </summary>
        public static readonly List<string> DefaultIncludes = new List<string> { "FefcoBox", "ProductionQuality" };
    }

    public static class EstimateManagementHelper
    {
        public static async Task<Estimate> SaveAsync(ErpDatabaseContainer dbContext, Estimate estimate)
        {
            // Params is not mapped, so only the stored columns and details are written; a
            // DbUpdateException returns null.
            dbContext.Estimates.Add(estimate);
            try
            {
                await dbContext.SaveChangesAsync();
                return estimate;
            }
            catch (DbUpdateException)
            {
                return null;
            }
        }

        public static async Task<bool> DeleteAsync(int estimateId)
        {
            using var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);
            // A missing or already deleted estimate returns false; otherwise the row is flagged,
            // not removed.
            var estimate = await dbContext.Estimates.FirstOrDefaultAsync(x => x.Id == estimateId && !x.IsDeleted);
            if (estimate == null)
            {
                return false;
            }
            estimate.IsDeleted = true;
            await dbContext.SaveChangesAsync();
            return true;
        }
    }
}
