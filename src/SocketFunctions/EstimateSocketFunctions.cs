/*
 * Creates and deletes estimates on socket request. Get loads the Bom with EstimateHelper's
 * includes and lets an EstimateHub add one lot dated today for the requested quantity, customer,
 * destination and cost type. It saves that estimate and replies with it as a JSON string. Delete
 * removes an estimate by id through EstimateManagementHelper. Failures are answered with the
 * "somethingWentWrong" error, except a null delete request, which gets no acknowledgement at all.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;
using RalsaNex.Utils;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Estimates;
using ERP.Domain.Estimates.Classes;
using Newtonsoft.Json;
using SocketIOClient;

namespace RalsaNex.SocketFunctions;

class EstimateSocketFunctions
{
    internal static async Task Get(IEventContext response)
    {
        var socketRequest = response.GetValue<SocketRequestGetEstimate>(0);

        if (socketRequest == null)
        {
            await response.SendAckDataAsync(SocketResponse.error("somethingWentWrong"));
            return;
        }

        using (var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
        {
            var bom = await _getBom(socketRequest.bomId, dbContext);

            var estimateHub = new EstimateHub(bom);

            // The hub is initialized before any lot is added to it.
            await estimateHub.Initialize();

            // The request's costId becomes the suffix of a settings key, so a costId of 2 reads
            // "Advanced.ComboBoxItemsIds.UsersCosts:2" and gets the configured cost type id.
            var costKey = $"Advanced.ComboBoxItemsIds.UsersCosts:{socketRequest.costId}";
            int costTypeId = AppSettings.GetValue<int>(costKey);


            var estimateResult = await estimateHub.AddLotAsync(socketRequest.quantity, DateTime.Today, socketRequest.customerId, socketRequest.destinationId, costTypeId);

            if (estimateResult == null)
            {
                await response.SendAckDataAsync(SocketResponse.error("somethingWentWrong"));
                return;
            }

            var saveResult = await EstimateManagementHelper.SaveAsync(dbContext, estimateResult);

            if (saveResult == null)
            {
                await response.SendAckDataAsync(SocketResponse.error("somethingWentWrong"));
                return;
            }

            // Params is cleared only after the save, so it is left out of the reply. Ignore skips
            // any property that points back to an object already being written, so cycles do not
            // stop serialization.
            estimateResult.Params = null;
            string json = JsonConvert.SerializeObject(
                estimateResult,
                new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                }
            );
            // The estimate is sent as a JSON string rather than an object, so the client has to
            // parse it again.
            await response.SendAckDataAsync(SocketResponse.success(json));
        }
    }

    internal static async Task Delete(IEventContext response)
    {
        var socketRequest = response.GetValue<SocketRequestDeleteEstimate>(0);

        if (socketRequest == null)
        {
            return;
        }
        bool isDeleted = await EstimateManagementHelper.DeleteAsync(socketRequest.estimateId);
        if (isDeleted)
        {
            await response.SendAckDataAsync(SocketResponse.success(new
            {
                estimateId = socketRequest.estimateId,
            }));
            return;
        }

        await response.SendAckDataAsync(
            SocketResponse.error("somethingWentWrong"));
    }

    /// <summary>
    /// Each include path from EstimateHelper.DefaultIncludes is applied so the Bom arrives with the
    /// related data the hub reads. The method returns null when no Bom has the id.
    /// </summary>
    private static async Task<Bom> _getBom(int bomId, ErpDatabaseContainer dbContext)
    {
        IQueryable<Bom> query = dbContext.Boms;

        if (EstimateHelper.DefaultIncludes != null)
        {
            foreach (var include in EstimateHelper.DefaultIncludes)
            {
                query = query.Include(include);
            }
        }

        return await query.Where(x => x.Id == bomId).FirstOrDefaultAsync();
    }

}
