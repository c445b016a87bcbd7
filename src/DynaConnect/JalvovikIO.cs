/*
 * Links the ERP database to an external HTTP API in both directions. A single shared HttpClient
 * sends customers, quote rows and quote status changes outward, and each helper that touches the
 * database opens its own context through CreateDbContext and disposes it when it returns. Inbound
 * DTOs for BOM projects and prototypes are upserted by their code. The Try* helpers turn every
 * exception and every non-success status into false, while Delete and CreateMany throw on a
 * non-success status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using DynaConnect.JalvovikIO.Functions;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.DatabaseContextManager;
using Microsoft.EntityFrameworkCore;

namespace DynaConnect.JalvovikIO
{
    public static class JalvovikIOClient
    {
        /// <summary>
        /// Built once, on first use of the class. Relative paths such as "customers" resolve
        /// against BaseAddress, so the configured URL needs a trailing '/' or its last segment is
        /// replaced. If the setting is not a valid absolute URI, the Uri constructor throws and
        /// that first use fails with TypeInitializationException.
        /// </summary>
        public static readonly HttpClient Http = new HttpClient { BaseAddress = new Uri(AppSettings.GetValue<string>("JalvovikIO:ApiUrl")) };

        /// <summary>
        /// Returns a new context on every call, and the caller must dispose it.
        /// </summary>
        public static ErpDatabaseContainer CreateDbContext() => new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);
    }
}

namespace DynaConnect.JalvovikIO.Functions
{
    public class JALVOVIKIO_GetQuoteRowResult
    {
        public int quoteRowId { get; set; }
        public int quoteId { get; set; }
        public int rowNumber { get; set; }
        public string productCode { get; set; }
        public decimal quantity { get; set; }
        public decimal price { get; set; }
        public decimal? quoteRowDiscount1 { get; set; }
        public decimal? quoteRowDiscount2 { get; set; }
        public int? destinationId { get; set; }
        public int? estimateId { get; set; }
        public bool isClosed { get; set; }
    }

    public static class JalvovikIOFunctions
    {
        /// <summary>
        /// Runs as a single query: rows of the quote that are not deleted, ordered by RowNumber.
        /// productCode is a subquery that takes the code of a non-deleted BOM for the row's
        /// product, and it is null when there is none. A quote with no rows gives an empty list.
        /// </summary>
        public static Task<List<JALVOVIKIO_GetQuoteRowResult>> JALVOVIKIO_GetQuoteRowsAsync(ErpDatabaseContainer dbContext, int quoteId) =>
            dbContext.QuoteRows.Where(x => x.QuoteId == quoteId && !x.IsDeleted).OrderBy(x => x.RowNumber)
                .Select(x => new JALVOVIKIO_GetQuoteRowResult
                {
                    quoteRowId = x.Id,
                    quoteId = x.QuoteId,
                    rowNumber = x.RowNumber,
                    productCode = dbContext.Boms.Where(b => b.ProductId == x.ProductId && !b.IsDeleted).Select(b => b.Code).FirstOrDefault(),
                    quantity = x.Quantity,
                    price = x.Price,
                    quoteRowDiscount1 = x.Discount1,
                    quoteRowDiscount2 = x.Discount2,
                    destinationId = x.DestinationId,
                    estimateId = x.EstimateId,
                    isClosed = x.IsClosed
                }).ToListAsync();
    }
}

namespace DynaConnect.JalvovikIO.Requests.Customers
{
    public static class Helper
    {
        /// <summary>
        /// Posts a customer row and reports success as a bool without throwing.
        /// </summary>
        public static async Task<bool> TryCreate(int customerId)
        {
            try
            {
                using var dbContext = JalvovikIOClient.CreateDbContext();
                // FindAsync returns null for an unknown id, and Entry then throws, so a missing
                // customer also ends in false through the catch.
                var values = dbContext.Entry(await dbContext.Customers.FindAsync(customerId)).CurrentValues;
                // Sends every mapped property of the entity as a name-to-value dictionary. The web
                // JSON defaults camel-case property names but not dictionary keys, so the keys
                // keep the model's property names.
                var response = await JalvovikIOClient.Http.PostAsJsonAsync("customers", values.Properties.ToDictionary(x => x.Name, x => values[x]));
                // A non-success status gives false, not an exception.
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace DynaConnect.JalvovikIO.Requests.QuoteRows
{
    /// <summary>
    /// Per-row shape nested in QuoteSchema.quoteRows.
    /// </summary>
    public class QuoteRowSyncSchema
    {
        public int? quoteRowId { get; set; }
        public string productCode { get; set; }
        public double quantity { get; set; }
        public decimal price { get; set; }
        public decimal? quoteRowDiscount1 { get; set; }
        public decimal? quoteRowDiscount2 { get; set; }
        public int? destinationId { get; set; }
        public int? estimateId { get; set; }
        public bool isClosed { get; set; }
        public bool? isDeleted { get; set; }
    }

    public static class Helper
    {
        /// <summary>
        /// Sends DELETE quoteRows/{id} without touching the database. A non-success status throws
        /// HttpRequestException.
        /// </summary>
        public static async Task Delete(int quoteRowId) =>
            (await JalvovikIOClient.Http.DeleteAsync($"quoteRows/{quoteRowId}")).EnsureSuccessStatusCode();

        /// <summary>
        /// Posts every current row of the quote as a single JSON array, and an empty quote still
        /// posts []. A non-success status throws.
        /// </summary>
        public static async Task CreateMany(int quoteId)
        {
            using var dbContext = JalvovikIOClient.CreateDbContext();
            var rows = await JalvovikIOFunctions.JALVOVIKIO_GetQuoteRowsAsync(dbContext, quoteId);
            (await JalvovikIOClient.Http.PostAsJsonAsync("quoteRows", rows)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Patches quotes/{quoteId}, not a quote-row path, with the body {"quoteStatusId": n}. The
        /// anonymous member's name becomes the JSON key.
        /// </summary>
        public static async Task<bool> TryPatch(int quoteId, int quoteStatusId)
        {
            try
            {
                var response = await JalvovikIOClient.Http.PatchAsJsonAsync($"quotes/{quoteId}", new { quoteStatusId });
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace DynaConnect.JalvovikIO.Requests.Quotes
{
    public class QuoteSchema
    {
        public int? quoteId { get; set; }
        public string customerCode { get; set; }
        public string customerReference { get; set; }
        public bool? isDeleted { get; set; }
        public decimal? quoteDiscount1 { get; set; }
        public decimal? quoteDiscount2 { get; set; }
        public DateTime documentDate { get; set; }
        public DateTime? noticeDate { get; set; }
        public DateTime? expirationDate { get; set; }
        public string quoteStatusCode { get; set; }
        /// <summary>
        /// Starts as an empty list, so it stays empty rather than null when the JSON has no
        /// quoteRows key.
        /// </summary>
        public List<DynaConnect.JalvovikIO.Requests.QuoteRows.QuoteRowSyncSchema> quoteRows { get; set; } = new();
    }

    public class QuoteChangeStatusSchema
    {
        public int quoteId { get; set; }
        public int statusId { get; set; }
    }
}

namespace DynaConnect.JalvovikIO.Requests.ProductTransactions
{
    public class SocketRequestCustomerIssueDate
    {
        public string customerIssueDate { get; set; }
        public int productTransactionId { get; set; }
    }
}

namespace DynaConnect.JalvovikIO.Requests.BomProjects
{
    public class BomProjectSocketDTO
    {
        public string code { get; set; }
        public string description { get; set; }
        public string customerCode { get; set; }
    }

    public static class Helper
    {
        /// <summary>
        /// Upserts a BOM project by its code. An unknown or deleted customer code throws
        /// InvalidOperationException before any change, so nothing is saved.
        /// </summary>
        public static async Task SaveBomProjectFrom(BomProjectSocketDTO dto)
        {
            using var dbContext = JalvovikIOClient.CreateDbContext();
            var customer = await dbContext.Customers.FirstOrDefaultAsync(x => x.Code == dto.customerCode && !x.IsDeleted)
                ?? throw new InvalidOperationException($"Customer {dto.customerCode} not found");
            // Matched by code alone, so an existing project is reused and its description and
            // customer are overwritten.
            var bomProject = await dbContext.BomProjects.FirstOrDefaultAsync(x => x.Code == dto.code);
            if (bomProject == null)
            {
                // Add begins tracking the new entity, so the values assigned below are saved with
                // it in the same SaveChangesAsync.
                bomProject = dbContext.BomProjects.Add(new BomProject { Code = dto.code }).Entity;
            }
            bomProject.Description = dto.description;
            bomProject.CustomerId = customer.Id;
            await dbContext.SaveChangesAsync();
        }
    }
}

namespace DynaConnect.JalvovikIO.Requests.Prototypes
{
    public class PrototypeSocketDTO
    {
        public string code { get; set; }
        public string description { get; set; }
        public string bomCode { get; set; }
    }

    public static class Helper
    {
        /// <summary>
        /// Same upsert as SaveBomProjectFrom, keyed on the prototype code and linked to a
        /// non-deleted BOM found by bomCode. A missing BOM throws before anything is saved.
        /// </summary>
        public static async Task SavePrototypeFrom(PrototypeSocketDTO dto)
        {
            using var dbContext = JalvovikIOClient.CreateDbContext();
            var bom = await dbContext.Boms.FirstOrDefaultAsync(x => x.Code == dto.bomCode && !x.IsDeleted)
                ?? throw new InvalidOperationException($"Bom {dto.bomCode} not found");
            var prototype = await dbContext.Prototypes.FirstOrDefaultAsync(x => x.Code == dto.code);
            if (prototype == null)
            {
                prototype = dbContext.Prototypes.Add(new Prototype { Code = dto.code }).Entity;
            }
            prototype.Description = dto.description;
            prototype.BomId = bom.Id;
            await dbContext.SaveChangesAsync();
        }
    }
}
