/*
 * Socket.IO client entry point. It first makes sure the ERP database exists, then registers every
 * entry of Handlers under its event name, connects to the configured URL and waits forever while
 * the handlers answer events. Handlers is also the table the tests call directly, so an event name
 * maps to the same function both in tests and at run time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ERP.Database;
using ERP.Domain.Components;
using ERP.Domain.DatabaseContextManager;
using Microsoft.EntityFrameworkCore;
using RalsaNex.SocketFunctions;
using SocketIOClient;

namespace RalsaNex;

internal static class Program
{
    /// <summary>
    /// Keys are matched exactly against incoming event names, so changing a key changes which event
    /// the entry answers. Some entries wrap their function in a lambda that passes the event name
    /// as a second argument; the rest take the context alone.
    /// </summary>
    internal static readonly Dictionary<string, Func<IEventContext, Task>> Handlers = new Dictionary<string, Func<IEventContext, Task>>
    {
        ["Bom:GetInternalBom"] = x => BomSocketFunctions.GetInternalBom(x, "Bom:GetInternalBom"),
        ["Bom:GetExternalBom"] = x => BomSocketFunctions.GetExternalBom(x, "Bom:GetExternalBom"),
        ["Bom:GetActiveBomPdfs"] = x => BomSocketFunctions.GetActiveBomPdfs(x, "Bom:GetActiveBomPdfs"),
        ["BomProject:create"] = BomProjectFunctions.create,
        ["Prototype:create"] = PrototypeFunctions.create,
        ["Customers:convertProspect"] = CustomersFunctions.convertProspect,
        ["Estimate:Get"] = EstimateSocketFunctions.Get,
        ["Estimate:Delete"] = EstimateSocketFunctions.Delete,
        ["FastEstimate:Calculate"] = x => FastEstimateSocketFunctions.Calculate(x, "FastEstimate:Calculate"),
        ["Order:GetOrderStatus"] = x => OrderSocketFunctions.GetOrderStatus(x, "Order:GetOrderStatus"),
        ["ProductTransaction:GetTripDocument"] = ProductTransactionSocketFunctions.GetTripDocument,
        ["ProductTransaction:GetInvoice"] = ProductTransactionSocketFunctions.GetInvoice,
        ["ProductTransaction:GetDDT"] = ProductTransactionSocketFunctions.GetDDT,
        ["ProductTransaction:SetCustomerIssueDateFromApp"] = ProductTransactionSocketFunctions.SetCustomerIssueDateFromApp,
        ["Quote:quoteSync"] = QuoteFunctions.quoteSync,
        ["Quote:changeStatus"] = QuoteFunctions.changeStatus,
        ["Quote:changeStatusNew"] = QuoteFunctions.changeStatusNew,
        ["Quote:getPdf"] = QuoteFunctions.getPdf,
        ["RDA:getPurchaseRequestsList"] = RDASocketFunctions.getPurchaseRequestsList,
        ["RDA:getPurchaseReuquestsValidationRulesList"] = RDASocketFunctions.getPurchaseRequestsValidationRulesList,
        ["RDA:validatePurchaseRequest"] = RDASocketFunctions.validatePurchaseRequest,
        ["RDA:rejectPurchaseRequest"] = RDASocketFunctions.rejectPurchaseRequest,
        ["RDA:notifyPurchaseRequest"] = RDASocketFunctions.notifyPurchaseRequest,
    };

    /// <summary>
    /// EnsureCreated returns true only when it has just created the database, so the
    /// database/erp.sql script runs once and never against a database that already existed.
    /// </summary>
    internal static void CreateDatabase()
    {
        using var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);
        if (dbContext.Database.EnsureCreated())
        {
            dbContext.Database.ExecuteSqlRaw(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "database", "erp.sql")));
        }
    }

    private static async Task Main()
    {
        // Runs before connecting, so the schema is in place before any handler can run.
        CreateDatabase();
        var url = AppSettings.GetValue<string>("JalvovikIO:Url");
        var client = new SocketIO(new Uri(url));
        // Registered before ConnectAsync, so they are in place when events start arriving.
        foreach (var handler in Handlers)
        {
            client.On(handler.Key, handler.Value);
        }
        await client.ConnectAsync();
        Console.WriteLine($"Connected to {url}");
        // Keeps the process alive; all further work happens in the socket callbacks.
        await Task.Delay(Timeout.Infinite);
    }
}
