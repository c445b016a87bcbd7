/*
 * Builds an order confirmation PDF for the order with a given document number and returns the
 * exporter's result in a list. It loads the first non-deleted order with that number and attaches
 * that order's non-deleted sales rows in row order. It then sets the confirmation number and
 * exports with the "OrderConfirmation" template, using the base path of the attachment type that
 * shares the template's type name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.EntityFrameworkCore;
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
    class OrderExportFunctions
    {
		public async static Task<List<string>> WebSocketExportOrderStatus(string documentNumber)
		{
			var files = new List<string>();

			using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
			{
				dbContext.Configuration.LazyLoadingEnabled = true;

				var entity = dbContext.Orders.Where(x => x.DocumentNumber == documentNumber && !x.IsDeleted).FirstOrDefault();


				var model = new OrderModel(entity);
				// ToList runs the query first, so each SalesOrderRowModel is built in memory from
				// a row whose listed relations are already loaded.
				model.ConfirmationSalesOrderRowModels = new ObservableCollection<SalesOrderRowModel>(
					dbContext.SalesOrderRows.Include("Order").Include("Certification").Include("Product").Include("Charges").Include("Deliveries").
					Include("Product.MainMeasureUnit").Include("Product.AlternativeMeasureUnit").
					Where(x => !x.IsDeleted && x.SalesOrderId == model.Entity.Id).OrderBy(x => x.RowNumber)
					.ToList().Select(x => new SalesOrderRowModel(x))
					);
				model.SetConfirmationNumber(dbContext);

				var exporter = new FormatExporter.PdfExporter<Order>
				{
					DataSource = model
				};

				PdfTemplate pdfTemplate;
				using (var templateViewModel = new PdfTemplateModel())
				{
					// TypeIdComboBoxItem is included because its name is read again for the
					// attachment lookup, after this model has been disposed.
					pdfTemplate = templateViewModel.GetEntities(x => x.TypeIdComboBoxItem.Name == "OrderConfirmation", new List<string> { "TypeIdComboBoxItem" })
						.FirstOrDefault();
				}
				var pdfTemplateModel = new PdfTemplateModel(pdfTemplate);


                var attachment = dbContext.AttachmentTypes.Where(x => x.Name == pdfTemplateModel.Entity.TypeIdComboBoxItem.Name).AsNoTracking().FirstOrDefault();

				// If no attachment type matches, the base path passed is null.
				var file = await Exporter.ExportTask(exporter, pdfTemplateModel, attachment?.AbsoluteBasePath, null, new Progress<int>(), false, true);
				files.Add(file);
			}
			return files;
		}
	}
}
