/*
 * Shared test harness. TestEventContext plays the socket event context: it holds the arguments as
 * JSON and keeps the first acknowledged object. Erp's static constructor points configuration at a
 * new SQLite file in a temporary folder, starts an HTTP listener on a free loopback port for the
 * outbound API that records each request and answers {}, and then builds the database. Tests seed
 * rows with Add and call handlers through Send. Parallelization is turned off because every test
 * shares that one database, folder and listener.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using ERP.Database;
using ERP.Domain.DatabaseContextManager;
using SocketIOClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalsaNex.Tests;

internal class TestEventContext : IEventContext
{
    private readonly JsonArray _arguments;

    public TestEventContext(object[] arguments)
    {
        // Serialized once, so each GetValue call deserializes a fresh object from the same JSON.
        _arguments = JsonSerializer.SerializeToNode(arguments).AsArray();
    }

    public JsonNode Ack { get; private set; }
    public string RawText => _arguments.ToJsonString();

    public T GetValue<T>(int index) => _arguments[index].Deserialize<T>();

    public object GetValue(Type type, int index) => _arguments[index].Deserialize(type);

    public Task SendAckDataAsync(IEnumerable<object> data) => SendAckDataAsync(data, CancellationToken.None);

    public Task SendAckDataAsync(IEnumerable<object> data, CancellationToken cancellationToken)
    {
        // Only the first item is kept, matching the extension that acks with a one-element array.
        Ack = JsonSerializer.SerializeToNode(data)[0];
        return Task.CompletedTask;
    }
}

/// <summary>A fresh erp.db and a listener in place of the platform's API, set up once for every test.</summary>
internal static class Erp
{
    /// <summary>
    /// A new folder for each test process, so every run starts from an empty database.
    /// </summary>
    public static readonly string Folder = Directory.CreateTempSubdirectory("ralsanex").FullName;
    public static readonly ConcurrentQueue<string> ApiCalls = new ConcurrentQueue<string>();

    static Erp()
    {
        var connectionString = $"Data Source={Path.Combine(Folder, "erp.db")}";
        // Set in the static constructor, before any configuration is read; JalvovikIOClient reads
        // its URL on first use, so the API setting below must also exist before that. The '__'
        // names are the environment form of the ':' keys.
        Environment.SetEnvironmentVariable("ConnectionStrings__Erp", connectionString);
        Environment.SetEnvironmentVariable("ConnectionStrings__Views", connectionString);
        Environment.SetEnvironmentVariable("Assets__ExportPath", Path.Combine(Folder, "exports"));
        // Port 0 lets the OS pick a free port, which is then released and given to the
        // HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // HttpListener prefixes must end with '/', and the trailing slash also keeps relative API
        // paths under /api/.
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/api/";
        probe.Stop();
        Environment.SetEnvironmentVariable("JalvovikIO__ApiUrl", url);
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Runs for the whole process. Each request is logged as "METHOD path body" and answered
        // with {}.
        Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                using var reader = new StreamReader(context.Request.InputStream);
                ApiCalls.Enqueue($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {await reader.ReadToEndAsync()}");
                context.Response.OutputStream.Write("{}"u8);
                context.Response.Close();
            }
        });
        // Last, so it uses the connection string set above.
        Program.CreateDatabase();
    }

    public static ErpDatabaseContainer Db() => new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);

    /// <summary>
    /// Saves with its own short-lived context. EF writes generated keys back onto the instance, so
    /// the returned entity carries its Id, and any new related entities are inserted with it.
    /// </summary>
    public static T Add<T>(T entity) where T : class
    {
        using var dbContext = Db();
        dbContext.Add(entity);
        dbContext.SaveChanges();
        return entity;
    }

    public static Customer Customer(string code) => Add(new Customer { Code = code, Name1 = $"Cliente {code}" });

    /// <summary>
    /// Every call inserts a new Product, ProductionQuality and BomDetail. Pass null for fefcoBoxId
    /// to get a BOM without a box.
    /// </summary>
    public static Bom Bom(string code, int? fefcoBoxId = 1) => Add(new Bom
    {
        Code = code,
        Product = new Product { Code = $"P{code}", Description1 = $"Scatola {code}" },
        ProductionQuality = new ProductionQuality { Code = "BC", PricePerSquareMeter = 0.6m },
        FefcoBoxId = fefcoBoxId,
        BomDetail = new BomDetail { BoxInternalLength = 300, BoxInternalWidth = 200, BoxInternalHeight = 150 }
    });

    /// <summary>
    /// Calls the handler directly, without a socket. An unknown event name throws
    /// KeyNotFoundException, and the result is null if the handler never acks.
    /// </summary>
    public static async Task<JsonNode> Send(string eventName, params object[] arguments)
    {
        var context = new TestEventContext(arguments);
        await Program.Handlers[eventName](context);
        return context.Ack;
    }

    /// <summary>
    /// Latin-1 maps each byte to one char, so plain text inside the PDF bytes can be found with
    /// Contains.
    /// </summary>
    public static string PdfText(JsonNode base64) => Encoding.Latin1.GetString(Convert.FromBase64String((string)base64));
}
