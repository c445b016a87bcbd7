/*
 * Produces a PDF of a bill of materials from a BomModel and returns the string the shared exporter
 * yields. Both methods run the same steps. They differ only in which stored PDF template they pick
 * by type name: "Bom" or "ExternalBom".
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ERP.Core.Models;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components.Exporter;
using ERP.Domain.DatabaseContextManager;
using Exporter = ERP.Domain.Components.Exporter.Exporter;

namespace RalsaNex.ExportFunctions
{
    class BomExportFunctions
    {
        public async static Task<string> ExportInternal(BomModel model)
        {
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                var exporter = new FormatExporter.PdfExporter<Bom>
                {
                    DataSource = model
                };
                // Picks the first stored template whose type item is named "Bom". The ExternalBom
                // export below differs only in this name.
                var templateViewModel = new PdfTemplateModel(dbContext.PdfTemplates.FirstOrDefault(x => x.TypeIdComboBoxItem.Name == "Bom"));

                // The await sits inside the using block, so the database context stays open until
                // the export finishes.
                return await Exporter.ExportTask(exporter, templateViewModel, null, null, new Progress<int>(), false, true);
            }
        }

        public async static Task<string> ExportExternal(BomModel model)
        {
            using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                var exporter = new FormatExporter.PdfExporter<Bom>
                {
                    DataSource = model
                };
                var templateViewModel = new PdfTemplateModel(dbContext.PdfTemplates.FirstOrDefault(x => x.TypeIdComboBoxItem.Name == "ExternalBom"));

                return await Exporter.ExportTask(exporter, templateViewModel, null, null, new Progress<int>(), false, true);
            }
        }
    }
}
