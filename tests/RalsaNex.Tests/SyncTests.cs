/*
 * Tests messages that store incoming data and, for customers and quotes, record outgoing platform
 * calls in Erp.ApiCalls. Each entry is compared as method, path, a space and the body. Each test
 * first seeds the customer, BOM or lookup rows that the message refers to. It then sends a message
 * built from an anonymous object and checks the reply, the rows read through a new context and the
 * recorded calls.
 */
using System.Linq;
using System.Threading.Tasks;
using ERP.Database;
using Xunit;

namespace RalsaNex.Tests;

public class SyncTests
{
    [Fact]
    public async Task BomProject_create_stores_and_updates_the_project()
    {
        var customer = Erp.Customer("BP1");

        var reply = await Erp.Send("BomProject:create", new { code = "P1", description = "Vassoio", customerCode = "BP1" });
        // Sending the same code again updates the existing project and adds none, so Single finds
        // one row with the second description.
        await Erp.Send("BomProject:create", new { code = "P1", description = "Vassoio grande", customerCode = "BP1" });

        Assert.Equal("{\"success\":true,\"data\":{}}", reply.ToJsonString());
        using var dbContext = Erp.Db();
        var project = dbContext.BomProjects.Single(x => x.Code == "P1");
        Assert.Equal(("Vassoio grande", customer.Id), (project.Description, project.CustomerId));
        // A customer code with no stored customer makes the reply fail.
        reply = await Erp.Send("BomProject:create", new { code = "P2", description = "Vassoio", customerCode = "NONE" });
        Assert.False((bool)reply["success"]);
    }

    [Fact]
    public async Task Prototype_create_stores_the_prototype_of_the_bom()
    {
        var bom = Erp.Bom("PRB1");

        // The prototype is linked through bomCode, so an unknown code such as NONE fails.
        var reply = await Erp.Send("Prototype:create", new { code = "PR1", description = "Prova", bomCode = "PRB1" });

        Assert.True((bool)reply["success"]);
        using var dbContext = Erp.Db();
        Assert.Equal(bom.Id, dbContext.Prototypes.Single(x => x.Code == "PR1").BomId);
        reply = await Erp.Send("Prototype:create", new { code = "PR2", description = "Prova", bomCode = "NONE" });
        Assert.False((bool)reply["success"]);
    }

    [Fact]
    public async Task ConvertProspect_stores_the_customer_and_sends_it_to_the_platform()
    {
        // The default currency, carriage, transport and payment rows give the conversion values to
        // assign; the asserts expect the carriage and payment added here.
        Erp.Add(new Currency { IsDefault = true });
        var carriage = Erp.Add(new CarriageType());
        Erp.Add(new TransportType());
        var payment = Erp.Add(new PaymentMethod());

        var reply = await Erp.Send("Customers:convertProspect",
            new { main = new { name1 = "Prospect Srl", vatNumber = "IT123", email = "a@b.it", seriesId = 1 } });

        Assert.True((bool)reply["data"]["converted"]);
        using var dbContext = Erp.Db();
        var customer = dbContext.Customers.Single(x => x.Name1 == "Prospect Srl");
        // The message sends no address data, and the stored customer gets type 1, Cap "0" and
        // CityId 0.
        Assert.Equal((1, "0", 0, carriage.Id), (customer.CustomerTypeId, customer.Cap, customer.CityId, customer.CarriageTypeId));
        Assert.Equal(payment.Id, customer.CustomerSeries.Single().PaymentMethodId);
        Assert.Contains(Erp.ApiCalls, x => x.StartsWith("POST /api/customers") && x.Contains("Prospect Srl"));
    }

    [Fact]
    public async Task QuoteSync_stores_the_quote_deletes_rows_and_sends_them_to_the_platform()
    {
        Erp.Customer("QS1");
        Erp.Bom("QSB1");
        Erp.Bom("QSB2");
        Erp.Add(new QuoteStatus { Code = "OPEN" });
        var rows = new[] { new { productCode = "QSB1", quantity = 100.0, price = 1.5 }, new { productCode = "QSB2", quantity = 50.0, price = 2.0 } };

        var reply = await Erp.Send("Quote:quoteSync", new { customerCode = "QS1", documentDate = "2026-12-01T00:00:00", quoteRows = rows });

        // data holds one item per row in request order, each with its productCode, the quote id
        // and the row id.
        var data = reply["data"].AsArray();
        Assert.Equal(new[] { "QSB1", "QSB2" }, data.Select(x => (string)x["productCode"]));
        var quoteId = (int)data[0]["quoteId"];
        var rowId = (int)data[1]["quoteRowId"];
        using (var dbContext = Erp.Db())
        {
            Assert.Equal("Scatola QSB2", dbContext.QuoteRows.Find(rowId).Description1);
        }
        Assert.Contains(Erp.ApiCalls, x => x.StartsWith("POST /api/quoteRows") && x.Contains($"\"quoteRowId\":{rowId}"));

        // Resending with quoteId and a row flagged isDeleted updates the same quote; the row stays
        // with IsDeleted set, and a DELETE is recorded with an empty body after the space.
        reply = await Erp.Send("Quote:quoteSync", new
        {
            quoteId, customerCode = "QS1", documentDate = "2026-12-01T00:00:00",
            quoteRows = new[] { new { quoteRowId = rowId, productCode = "QSB2", quantity = 50.0, price = 2.0, isDeleted = true } }
        });

        Assert.Single(reply["data"].AsArray());
        using (var dbContext = Erp.Db())
        {
            Assert.True(dbContext.QuoteRows.Find(rowId).IsDeleted);
        }
        Assert.Contains($"DELETE /api/quoteRows/{rowId} ", Erp.ApiCalls);
        // An unknown quoteId is refused with this message.
        reply = await Erp.Send("Quote:quoteSync", new { quoteId = 999, customerCode = "QS1", quoteRows = rows });
        Assert.Equal("Quote not found", (string)reply["message"]);
    }

    [Fact]
    public async Task ChangeStatus_stores_the_status_and_patches_the_platform_quote()
    {
        var quote = Erp.Add(new Quote { CustomerId = Erp.Customer("CST1").Id, QuoteStatusId = 1 });

        var reply = await Erp.Send("Quote:changeStatus", new { main = new { quoteId = quote.Id, statusId = 2 } });

        Assert.True((bool)reply["success"]);
        using var dbContext = Erp.Db();
        Assert.Equal(2, dbContext.Quotes.Find(quote.Id).QuoteStatusId);
        // The doubled braces give literal JSON braces, so the PATCH must carry only the new status
        // id.
        Assert.Contains($"PATCH /api/quotes/{quote.Id} {{\"quoteStatusId\":2}}", Erp.ApiCalls);
    }
}
