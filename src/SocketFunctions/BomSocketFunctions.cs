/*
 * Serves bill-of-materials requests over the socket. Two handlers find a Bom row by the code in
 * the request and wrap it in a BomModel. They have BomExportFunctions render the internal or the
 * external PDF, then acknowledge with that file's bytes as Base64. The third handler only reports
 * whether one template file exists. Each handler opens its own database context and shares no
 * state with the others, and any exception caught inside the try is answered as an error carrying
 * its message.
 */
using RalsaNex.ExportFunctions;
using RalsaNex.Utils;
using Newtonsoft.Json;
using SocketIOClient;
using ERP.Database;
using ERP.Core.Models;
using ERP.Domain;
using ERP.Domain.Components.Exporter;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Estimates;
using ERP.Domain.Utilities.MathExtensions;
using ERP.Core.ViewModels;
using DynaConnect;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ERP.Core.ViewModels.DynaEstimates;
using Newtonsoft.Json.Linq;
using ZetaLongPaths;

namespace RalsaNex.SocketFunctions
{
    class BomSocketFunctions
    {
        internal static async Task GetInternalBom(IEventContext response, string eventName)
        {
            SocketRequest socketRequest = response.GetValue<SocketRequest>(0);

            try
            {
                using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
                {
                    // Lazy loading lets the exporter reach related rows through the Bom's
                    // navigation properties on access, which works only while this context is
                    // open; that is why the export runs inside the using block.
                    dbContext.Configuration.LazyLoadingEnabled = true;
                    // Whatever JSON value arrives in main is turned into its text form and
                    // compared exactly with Code.
                    var bomCode = socketRequest.main.ToString();

                    // FirstOrDefault yields null when no Bom has this code; if several share it,
                    // the first row the database returns is used.
                    var bom = dbContext.Boms.Where(x => x.Code == bomCode).FirstOrDefault();

                    var modelBom = new BomModel(bom);

                    if (bom == null)
                    {
                        await response.SendAckDataAsync(SocketResponse.error("Something went wrong"));
                        return;
                    }

                    // The exporter returns a file path, and a null or empty path is treated as "no
                    // PDF produced".
                    var pdfPathInterna = await BomExportFunctions.ExportInternal(modelBom);


                    if (!pdfPathInterna.IsNullOrEmpty())
                    {
                        List<string> files = new List<string>();
                        // The whole file is read into memory and encoded. It is wrapped in a
                        // one-item list, the same shape as the order status reply, which can carry
                        // several files.
                        files.Add(Convert.ToBase64String(File.ReadAllBytes(pdfPathInterna)));
                        await response.SendAckDataAsync(SocketResponse.success(new { main = files }));

                    }
                    else
                    {
                        await response.SendAckDataAsync(SocketResponse.error("Something went wrong"));
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception raised inside the try, including from the export or the file read,
                // reaches the client only as its message text.
                await response.SendAckDataAsync(SocketResponse.error(ex.Message));
                return;
            }

        }

        internal static async Task GetActiveBomPdfs(IEventContext response, string eventName)
        {

            try
            {
                SocketRequest socketRequest = response.GetValue<SocketRequest>(0);

                // The check appends a fixed backslash-separated relative path to the client
                // template folder, so internCheck is true only when ExternalBom\Model\Body.xml
                // exists there. No PDF is produced.
                bool internCheck = ZlpIOHelper.FileExists(DynaAssetsManager.GetClientPdfTemplatesPath() + @"\ExternalBom\Model\Body.xml");

                await response.SendAckDataAsync(SocketResponse.success(new { internCheck }));
            }
            catch (Exception ex)
            {
                await response.SendAckDataAsync(SocketResponse.error(ex.Message));
            }

        }

        internal static async Task GetExternalBom(IEventContext response, string eventName)
        {
            SocketRequest socketRequest = response.GetValue<SocketRequest>(0);

            try
            {
                using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
                {
                    dbContext.Configuration.LazyLoadingEnabled = true;
                    var bomCode = socketRequest.main.ToString();

                    var bom = dbContext.Boms.Where(x => x.Code == bomCode).FirstOrDefault();

                    var modelBom = new BomModel(bom);

                    if (bom == null)
                    {
                        await response.SendAckDataAsync(SocketResponse.error("Something went wrong"));
                        return;
                    }

                    // Same flow as the internal export, except that the external layout is
                    // rendered here.
                    var pdfPathExterna = await BomExportFunctions.ExportExternal(modelBom);


                    if (!pdfPathExterna.IsNullOrEmpty())
                    {
                        List<string> files = new List<string>();
                        files.Add(Convert.ToBase64String(File.ReadAllBytes(pdfPathExterna)));
                        // Unlike the internal reply, this one also echoes the Bom code so the
                        // client can match the file to its request.
                        await response.SendAckDataAsync(SocketResponse.success(new { main = files, code = bomCode }));

                    }
                    else
                    {
                        await response.SendAckDataAsync(SocketResponse.error("Something went wrong"));
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                await response.SendAckDataAsync(SocketResponse.error(ex.Message));
                return;
            }

        }
    }
}
