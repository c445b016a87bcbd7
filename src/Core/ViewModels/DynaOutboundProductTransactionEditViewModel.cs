/*
 * Exports a trip, an invoice or a DDT document to PDF. Each export pairs its data model with the
 * first non-deleted PdfTemplate whose type name matches.
 */
using System.Linq;
using System.Threading.Tasks;
using ERP.Core.Models;
using ERP.Database;
using ERP.Domain.Components.Exporter.FormatExporter;
using Exporter = ERP.Domain.Components.Exporter.Exporter;

namespace ERP.Core.ViewModels;

public static class DynaOutboundProductTransactionEditViewModel
{
    public static Task<string> ExportTripDocumentJalvovikIO(ErpDatabaseContainer dbContext, int tripId) =>
        Export(new ModelBase<Trip>(dbContext.Trips.Find(tripId)), dbContext, "TripDocument");

    public static Task<string> ExportInvoiceJalvovikIO(DynaOutboundProductTransactionModel model, ErpDatabaseContainer dbContext) =>
        Export(model, dbContext, "Invoice");

    public static Task<string> ExportForJalvovikIO(DynaOutboundProductTransactionModel model, ErpDatabaseContainer dbContext) =>
        Export(model, dbContext, "DDT");

    /// <summary>
    /// When no template matches, PdfTemplateModel gets a null Entity and ExportTask returns an
    /// empty string instead of a path.
    /// </summary>
    private static Task<string> Export<T>(ModelBase<T> model, ErpDatabaseContainer dbContext, string type) where T : class =>
        Exporter.ExportTask(new PdfExporter<T> { DataSource = model },
            new PdfTemplateModel(dbContext.PdfTemplates.FirstOrDefault(x => x.TypeIdComboBoxItem.Name == type && !x.IsDeleted)));
}
