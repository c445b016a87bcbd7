/*
 * Returns order status PDFs for a sales order row written as "documentNumber.rowNumber". The
 * handler checks that the row exists, exports the status PDFs for the whole document, and sends
 * every non-empty file path's contents as Base64 along with the document number. Exceptions are
 * answered as an error carrying their message.
 */
using RalsaNex.ExportFunctions;
using RalsaNex.Utils;
using ERP.Core.Models;
using ERP.Database;
using ERP.Domain.Components.Exporter;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Utilities.MathExtensions;
using SocketIOClient;
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ERP.Domain;
using ZetaLongPaths;

namespace RalsaNex.SocketFunctions
{
    class OrderSocketFunctions
    {
        internal static async Task GetOrderStatus(IEventContext response, string eventName)
        {
            SocketPdfBase64 socketRequest =
                response.GetValue<SocketPdfBase64>(0);

            try
            {
                using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
                {
                    var row = socketRequest.main.ToString();
                    // For "1234.3", documentNumber is "1234" and rowNumber is 3, and the query
                    // then looks for a stored RowNumber of 2. Text without a dot makes the index
                    // [1] throw, which the catch reports. An unparsable row part leaves rowNumber
                    // at 0.
                    var documentNumber = row.Split('.')[0];
                    int.TryParse(row.Split('.')[1], out int rowNumber);

                    if (!dbContext.SalesOrderRows.Any(x =>
                            x.Order.DocumentNumber == documentNumber && x.RowNumber == rowNumber - 1))
                    {
                        await response.SendAckDataAsync(SocketResponse.error("Order not found"));
                        return;
                    }

                    // The export is keyed only by document number, so the row check serves only to
                    // accept or reject the request.
                    var pdfPaths = await OrderExportFunctions.WebSocketExportOrderStatus(documentNumber);

                    List<string> files = new List<string>();

                    foreach (var file in pdfPaths)
                    {
                        if (!file.IsNullOrEmpty())
                        {
                            files.Add(Convert.ToBase64String(File.ReadAllBytes(file)));
                        }
                    }

                    // If every returned path was empty, the client gets an error instead of an
                    // empty list.
                    if (files.Any())
                    {
                        await response.SendAckDataAsync(SocketResponse.success(new { main = files, code = documentNumber }));
                        return;
                    }
                    
                    await response.SendAckDataAsync(SocketResponse.error("Something went wrong"));

                }
            }
            catch (Exception ex)
            {
                await response.SendAckDataAsync(SocketResponse.error(ex.Message));
            }
        }

    }


}
