/*
 * Socket event handlers that serve ERP product transaction data to the caller. Three handlers look
 * up a non-deleted trip or product transaction and run an export from
 * DynaOutboundProductTransactionEditViewModel that returns a file path. They read that file and
 * reply with its bytes as Base64 strings plus an identifier. The fourth handler writes a customer
 * issue date back to a product transaction. Each handler opens its own ErpDatabaseContainer on the
 * selected connection string, and exceptions are caught and returned as an error acknowledgement
 * with the exception message.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using DynaConnect.JalvovikIO.Requests.ProductTransactions;
using RalsaNex.Utils;
using ERP.Core.Models;
using ERP.Core.ViewModels;
using ERP.Database;
using ERP.Domain;
using Newtonsoft.Json.Linq;
using SocketIOClient;
using ZetaLongPaths;

namespace RalsaNex.SocketFunctions
{
    class ProductTransactionSocketFunctions
    {
        /// <summary>
        /// Replies to a request whose main value is a trip document number with the exported trip
        /// document as Base64. An unknown number, an empty export path or any exception gives an
        /// error acknowledgement instead.
        /// </summary>
        internal static async Task GetTripDocument(IEventContext response)
        {
            try
            {
                var socketRequest = response.GetValue<SocketRequest>();

                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    // Lazy loading lets the export reach the trip's navigation properties without
                    // explicit includes.
                    dbContext.Configuration.LazyLoadingEnabled = true;
                    // main is used by its string form, so the match against DocumentNumber is an
                    // exact string comparison.
                    var documentNumber = socketRequest.main.ToString();

                    // Soft-deleted trips are excluded, and when several share a number
                    // FirstOrDefault takes whichever row the query returns first.
                    var trip = dbContext.Trips.Where(x => x.IsDeleted == false && x.DocumentNumber == documentNumber).FirstOrDefault();
                    if (trip is null)
                    {
                        await response.SendAckDataAsync(SocketResponse.error("Not Found"));
                        return;
                    }

                    var productConvertedStrings = new List<string>();
                    // The export result goes into a list and is converted in a loop, so this
                    // single export gives at most one Base64 entry.
                    var results = new List<string>();
                    results.Add(await DynaOutboundProductTransactionEditViewModel.ExportTripDocumentJalvovikIO(dbContext, trip.Id));

                    foreach (var result in results)
                    {
                        // An empty path means no file was produced: it is skipped and the reply
                        // falls to the error branch below.
                        if (!result.IsNullOrEmpty())
                        {
                            // The whole file is loaded into memory, and a path to a missing file
                            // throws into the catch block.
                            productConvertedStrings.Add(Convert.ToBase64String(File.ReadAllBytes(result)));
                        }
                    }

                    if (productConvertedStrings.Any())
                    {
                        // documentNumber echoes the request value so the caller can match the
                        // reply to its request.
                        await response.SendAckDataAsync(SocketResponse.success(new { content = productConvertedStrings, documentNumber = documentNumber }));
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
        /// Same flow as GetTripDocument, but main is an invoice number matched against
        /// InvoiceNumber. The transaction is wrapped in a DynaOutboundProductTransactionModel
        /// before ExportInvoiceJalvovikIO runs.
        /// </summary>
        internal static async Task GetInvoice(IEventContext response)
        {
            try
            {
                var socketRequest = response.GetValue<SocketRequest>();
                var documentNumber = socketRequest.main.ToString();
                var company = socketRequest.company.ToString();
                var username = socketRequest.username.ToString();

                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    dbContext.Configuration.LazyLoadingEnabled = true;
                    var productTransaction = dbContext.ProductTransactions.Where(x => x.IsDeleted == false && x.InvoiceNumber == documentNumber).FirstOrDefault();
                    if (productTransaction != null)
                    {

                        var itemModel = new DynaOutboundProductTransactionModel(productTransaction);

                        var productConvertedStrings = new List<string>();
                        var results = new List<string>();
                        results.Add(await DynaOutboundProductTransactionEditViewModel.ExportInvoiceJalvovikIO(itemModel, dbContext));

                        foreach (var result in results)
                        {
                            if (!result.IsNullOrEmpty())
                            {
                                productConvertedStrings.Add(Convert.ToBase64String(File.ReadAllBytes(result)));
                            }
                        }

                        if (productConvertedStrings.Any())
                        {
                            await response.SendAckDataAsync(SocketResponse.success(new { content = productConvertedStrings, documentNumber = documentNumber }));
                        }
                        else
                        {
                            await response.SendAckDataAsync(SocketResponse.error("Something went wrong"));
                        }
                    }
                    else
                    {
                        // A missing transaction and a failed export give the same error text, so
                        // the caller cannot tell them apart.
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
        /// Sets CustomerIssueDate on one product transaction. main holds a JSON string with
        /// productTransactionId and customerIssueDate, read by System.Text.Json, whose default
        /// property matching is case-sensitive.
        /// </summary>
        internal static async Task SetCustomerIssueDateFromApp(IEventContext response)
        {
            try
            {
                var socketRequest = response.GetValue<SocketRequest>();
                var mappedCustomerIssueDate = JsonSerializer.Deserialize<SocketRequestCustomerIssueDate>(socketRequest.main.ToString());

                // DateTime.Parse follows the current culture, and an unparseable date throws
                // before any database work, replying with the exception message.
                var customerIssueDate = DateTime.Parse(mappedCustomerIssueDate.customerIssueDate);

                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    // Deleted transactions are never matched, so only a live transaction is
                    // changed and saved.
                    var productTransaction = await dbContext.ProductTransactions.Where(x => x.Id == mappedCustomerIssueDate.productTransactionId && x.IsDeleted == false).FirstOrDefaultAsync();

                    if (productTransaction != null)
                    {
                        productTransaction.CustomerIssueDate = customerIssueDate;
                        await dbContext.SaveChangesAsync();
                    }

                    // A missing transaction still gets a success acknowledgement, with
                    // update_succeded false. where_id tags the reply, for example id 42 gives
                    // "42-issueDate".
                    await response.SendAckDataAsync(SocketResponse.success(new
                    {
                        update_succeded = productTransaction != null,
                        where_id = $"{mappedCustomerIssueDate.productTransactionId}-issueDate"

                    }));
                }
            }
            catch (Exception ex)
            {
                await response.SendAckDataAsync(SocketResponse.error(ex.Message));
            }
        }

        /// <summary>
        /// Exports the delivery document for the product transaction whose id is in main, using
        /// ExportForJalvovikIO, and replies as GetInvoice does.
        /// </summary>
        internal static async Task GetDDT(IEventContext response)
        {
            try
            {
                var socketRequest = response.GetValue<SocketRequest>();

                using (ErpDatabaseContainer dbContext = new ErpDatabaseContainer(DatabaseContextManager.ConnectionStringsManager.SelectedConnectionString))
                {
                    dbContext.Configuration.LazyLoadingEnabled = true;
                    int productTransactionId;
                    // A non-numeric main leaves productTransactionId at 0, so the lookup below
                    // searches for Id 0.
                    int.TryParse(socketRequest.main.ToString(), out productTransactionId);
                    var productTransaction = dbContext.ProductTransactions.Where(x => x.IsDeleted == false && x.Id == productTransactionId).FirstOrDefault();

                    if (productTransaction != null)
                    {

                        var itemModel = new DynaOutboundProductTransactionModel(productTransaction);

                        var productConvertedStrings = new List<string>();
                        var results = new List<string>();
                        results.Add(await DynaOutboundProductTransactionEditViewModel.ExportForJalvovikIO(itemModel, dbContext));

                        foreach (var result in results)
                        {
                            if (!result.IsNullOrEmpty())
                            {
                                productConvertedStrings.Add(Convert.ToBase64String(File.ReadAllBytes(result)));
                            }
                        }

                        if (productConvertedStrings.Any())
                        {
                            // Here documentNumber carries the numeric transaction id rather than a
                            // document number string.
                            await response.SendAckDataAsync(SocketResponse.success(new { content = productConvertedStrings, documentNumber = productTransactionId }));
                        }
                        else
                        {
                            await response.SendAckDataAsync(SocketResponse.error("Something went wrong"));
                        }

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
    }
}
