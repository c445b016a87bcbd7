/*
 * Socket event handlers for quotes: creating or updating a quote and its rows from a synced
 * payload, changing a quote's status, and returning a quote PDF as Base64. quoteSync maps the
 * payload onto a QuoteModel and resolves customer, status and products by code. It saves through
 * QuoteModel.Save, then reads back the saved rows and calls the JalvovikIO quote row helpers. The
 * PDF path runs from getPdf through _exportPdfTemplate, which finds the Quote template and checks
 * its body file, to _exportPdf, which runs a PdfExporter through Exporter.ExportTask and returns
 * the output file path. Each handler replies with a success or error acknowledgement, with
 * exceptions turned into error replies.
 */
using DynaConnect.JalvovikIO.Functions;
using DynaConnect.JalvovikIO.Requests.BomProjects;
using DynaConnect.JalvovikIO.Requests.QuoteRows;
using DynaConnect.JalvovikIO.Requests.Quotes;
using RalsaNex.Utils;
using RalsaNex.Utils.entities;
using ERP.Core.Models;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components.Exporter;
using ERP.Domain.Components.Exporter.FormatExporter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SocketIOClient;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ZetaLongPaths;

namespace RalsaNex.SocketFunctions
{
    class QuoteFunctions
    {

        /// <summary>
        /// Creates a quote when quoteId is null, and otherwise loads the non-deleted quote with
        /// that id. A missing quote is reported as "Quote not found" and nothing is saved.
        /// </summary>
        internal static async Task quoteSync(IEventContext response)
        {
            try
            {
                QuoteSchema quoteSync = response.GetValue<QuoteSchema>();
                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    QuoteModel model;
                    if (quoteSync.quoteId != null)
                    {
                        Quote quoteEntity = dbContext.Quotes.Where(x => x.Id == quoteSync.quoteId && !x.IsDeleted).FirstOrDefault();
                        if (quoteEntity != null)
                        {
                            model = new QuoteModel(quoteEntity.Id, dbContext);
                        }
                        else
                        {
                            await response.SendAckDataAsync(SocketResponse.error("Quote not found"));
                            return;
                        }
                    }
                    else
                    {
                        model = new QuoteModel(new Quote());
                    }
                    // If no non-deleted customer has this code, customer is null, the next line
                    // throws, and the catch replies with the exception message.
                    Customer customer = await dbContext.Customers.Where(x => x.Code == quoteSync.customerCode && !x.IsDeleted).FirstOrDefaultAsync();

                    model.CustomerId = customer.Id;
                    // An empty customer reference is stored as null rather than as an empty
                    // string.
                    model.Entity.CustomerReference = string.IsNullOrEmpty(quoteSync.customerReference) ? null : quoteSync.customerReference;
                    // A payload without isDeleted is treated as false.
                    model.Entity.IsDeleted = quoteSync.isDeleted ?? false;
                    // Null discounts and dates keep the entity's current values, so a partial
                    // payload does not clear them, while documentDate is applied unconditionally.
                    model.Entity.Discount1 = quoteSync.quoteDiscount1 ?? model.Entity.Discount1;
                    model.Entity.Discount2 = quoteSync.quoteDiscount2 ?? model.Entity.Discount2;
                    model.Date = quoteSync.documentDate;
                    model.Entity.NoticeDate = quoteSync.noticeDate ?? model.Entity.NoticeDate;
                    model.Entity.ExpirationDate = quoteSync.expirationDate ?? model.Entity.ExpirationDate;
                    QuoteStatus quoteStatus = dbContext.QuoteStatuses.Where(x => x.Code == quoteSync.quoteStatusCode && !x.IsDeleted).FirstOrDefault();
                    // An unknown status code falls back to the first non-deleted status the query
                    // returns, and with no statuses at all reading Id on null throws.
                    model.Entity.QuoteStatusId = (quoteStatus != null) ? quoteStatus.Id : dbContext.QuoteStatuses.Where(x => !x.IsDeleted).FirstOrDefault().Id;
                    // New rows are numbered after the rows already on the quote: with 3 existing
                    // rows, two new rows get 4 and 5, while rows sent with an id keep their stored
                    // RowNumber.
                    int rowNumber = model.Entity.QuoteRows.Count + 1;
                    foreach (QuoteRowSyncSchema quoteRowSchema in quoteSync.quoteRows)
                    {
                        QuoteRow quoteRow;
                        if (quoteRowSchema.quoteRowId != null)
                        {
                            // A row id that matches no non-deleted row leaves quoteRow null, and
                            // the assignments below throw into the catch.
                            quoteRow = dbContext.QuoteRows.Where(x => x.Id == quoteRowSchema.quoteRowId && !x.IsDeleted).FirstOrDefault();
                        }
                        else
                        {
                            quoteRow = new QuoteRow();
                        }
                        // The product is found through the BOM with the row's product code, and
                        // First throws when no non-deleted BOM has that code.
                        Product product = dbContext.Boms.Where(x => x.Code == quoteRowSchema.productCode && !x.IsDeleted).Select(x => x.Product).First();
                        quoteRow.EstimateId = quoteRowSchema.estimateId;
                        quoteRow.ProductId = product.Id;
                        // Descriptions are copied from the product, not taken from the payload.
                        quoteRow.Description1 = product.Description1;
                        quoteRow.Description2 = product.Description2;
                        quoteRow.Description3 = product.Description3;
                        quoteRow.Quantity = (decimal)quoteRowSchema.quantity;
                        quoteRow.Discount1 = quoteRowSchema.quoteRowDiscount1;
                        quoteRow.Discount2 = quoteRowSchema.quoteRowDiscount2;
                        quoteRow.DestinationId = quoteRowSchema.destinationId;
                        quoteRow.Price = quoteRowSchema.price;
                        quoteRow.IsClosed = quoteRowSchema.isClosed;
                        quoteRow.RowNumber = quoteRowSchema.quoteRowId != null ? quoteRow.RowNumber : rowNumber++;
                        quoteRow.IsDeleted = quoteRowSchema.isDeleted ?? false;
                        // Rows flagged as deleted are soft-deleted locally and also sent to the
                        // JalvovikIO row Delete helper, and a row without an id passes -1.
                        if (quoteRowSchema.isDeleted == true)
                        {
                            await DynaConnect.JalvovikIO.Requests.QuoteRows.Helper.Delete(quoteRowSchema.quoteRowId ?? -1);
                        }
                        model.Entity.QuoteRows.Add(quoteRow);
                    }
                    // Save returning null leads to the "Error saving" reply.
                    Quote quoteSaved = model.Save(dbContext);
                    if (quoteSaved != null)
                    {
                        // The saved rows are read back with JALVOVIKIO_GetQuoteRowsAsync before
                        // CreateMany runs, and that list becomes the success payload.
                        List<JALVOVIKIO_GetQuoteRowResult> quoteRowResults = await JalvovikIOFunctions.JALVOVIKIO_GetQuoteRowsAsync(dbContext, quoteSaved.Id);
                        await DynaConnect.JalvovikIO.Requests.QuoteRows.Helper.CreateMany(quoteSaved.Id);
                        await response.SendAckDataAsync(SocketResponse.success(quoteRowResults));
                        return;
                    }
                    else
                    {
                        await response.SendAckDataAsync(SocketResponse.error("Error saving"));
                    }
                }
            }
            catch (Exception ex)
            {
                await response.SendAckDataAsync(SocketResponse.error(ex.Message));
            }
        }
        /// <summary>
        /// Sets a quote's status id from main, saves, then passes the quote and status ids to
        /// QuoteRows.Helper.TryPatch. The quote is found by id with no IsDeleted filter, and First
        /// throws when none exists, which gives an error acknowledgement.
        /// </summary>
        internal static async Task changeStatus(IEventContext response)
        {
            try
            {
                var socketRequest = response.GetValue<SocketSync<QuoteChangeStatusSchema>>();
                int quoteId = socketRequest.main.quoteId;
                int quoteStatusId = socketRequest.main.statusId;
                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    var quote = dbContext.Quotes.Where(x => x.Id == quoteId).First();
                    quote.QuoteStatusId = quoteStatusId;
                    await dbContext.SaveChangesAsync();
                    // TryPatch runs only after the status change is saved, so a failure here
                    // leaves the new status in the database while the caller gets an error
                    // acknowledgement.
                    await DynaConnect.JalvovikIO.Requests.QuoteRows.Helper.TryPatch(quoteId, quoteStatusId);
                    await response.SendAckDataAsync(SocketResponse.success(new { }));
                }
            }
            catch (Exception ex)
            {
                await response.SendAckDataAsync(SocketResponse.error(ex.Message));
            }
        }
        /// <summary>
        /// Same status update as changeStatus, without the TryPatch call.
        /// </summary>
        internal static async Task changeStatusNew(IEventContext response)
        {
            try
            {
                var socketRequest = response.GetValue<SocketSync<QuoteChangeStatusSchema>>();
                int quoteId = socketRequest.main.quoteId;
                int quoteStatusId = socketRequest.main.statusId;
                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    var quote = dbContext.Quotes.Where(x => x.Id == quoteId).First();
                    quote.QuoteStatusId = quoteStatusId;
                    await dbContext.SaveChangesAsync();
                    await response.SendAckDataAsync(SocketResponse.success(new { }));
                }
            }
            catch (Exception ex)
            {
                await response.SendAckDataAsync(SocketResponse.error(ex.Message));
            }
        }
        /// <summary>
        /// Replies with the PDF for quoteId as a one-item Base64 list. A missing template, a
        /// missing body file or an empty export path gives "Something went wrong".
        /// </summary>
        internal static async Task getPdf(IEventContext response)
        {
            try
            {
                SocketRequestQuotePdf socketRequest = response.GetValue<SocketRequestQuotePdf>();

                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    var quotePdfConvertedStrings = new List<string>();

                    // shouldPrintQuality is passed as false, so the exported quote has
                    // ShouldPrintQuality off.
                    var result = await _exportPdfTemplate(socketRequest.quoteId, false);

                    if (!result.IsNullOrEmpty())
                    {
                        quotePdfConvertedStrings.Add(Convert.ToBase64String(File.ReadAllBytes(result)));
                    }

                    if (quotePdfConvertedStrings.Any())
                    {
                        await response.SendAckDataAsync(SocketResponse.success(new
                        {
                            content = quotePdfConvertedStrings
                        }));
                    }
                    else
                    {
                        await response.SendAckDataAsync(SocketResponse.error("Something went wrong"));
                    }
                }
            }
            catch (Exception ex)
            {

                await response.SendAckDataAsync(SocketResponse.error(ex.Message));
            }
        }
        /// <summary>
        /// Returns an empty string, not null, when no template or body file exists, which getPdf
        /// detects through IsNullOrEmpty.
        /// </summary>
        private static async Task<string> _exportPdfTemplate(int quoteId, bool shouldPrintQuality)
        {
            var outputName = string.Empty;
            PdfTemplate template = null;
            using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
            {
                dbContext.Configuration.LazyLoadingEnabled = true;
                // Include loads the type item so the filter on its Name can run, and the first
                // non-deleted template typed "Quote" is used.
                template = dbContext.PdfTemplates.Include("TypeIdComboBoxItem")
                    .Where(x => x.TypeIdComboBoxItem.Name == "Quote" && !x.IsDeleted).FirstOrDefault();
                // Besides the template record, the Body.xml file under the client template path in
                // Quote\Model must exist, or no export runs.
                if (template == null || !ZlpIOHelper.FileExists(DynaAssetsManager.GetClientPdfTemplatesPath() + @"\Quote\Model\Body.xml")) return string.Empty;
                // PdfTemplateModel is disposed only after the export finishes, since the await
                // sits inside the using block.
                using (PdfTemplateModel pdfTemplateModel = new PdfTemplateModel(template))
                {
                    outputName = await _exportPdf(quoteId, dbContext, pdfTemplateModel, shouldPrintQuality);
                }
            }
            return outputName;
        }
        /// <summary>
        /// Loads the quote by id, wraps it in a QuoteModel as the exporter's data source, and
        /// returns the file path produced by Exporter.ExportTask.
        /// </summary>
        private static async Task<string> _exportPdf(int quoteId, ErpDatabaseContainer dbContext, PdfTemplateModel pdfTemplateModel, bool shouldPrintQuality)
        {
            var outputFilePath = string.Empty;

            // First throws for an unknown id, and the exception propagates up to getPdf's catch.
            var quote = dbContext.Quotes.Where(x => x.Id == quoteId).First();

            using (var quoteModel = new QuoteModel(quote))
            {
                quoteModel.ShouldPrintQuality = shouldPrintQuality;

                PdfExporter<Quote> exporter = new PdfExporter<Quote>();
                exporter.DataSource = quoteModel;

                outputFilePath = await Exporter.ExportTask(exporter, pdfTemplateModel);
            }
            return outputFilePath;
        }
    }
}
