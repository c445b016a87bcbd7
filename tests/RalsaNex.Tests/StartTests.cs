/*
 * Checks the database setup and two message handlers that each change one stored field, reading
 * the results back through a new database context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ERP.Database;
using ERP.Database.Views;
using ERP.Domain.DatabaseContextManager;
using Xunit;

namespace RalsaNex.Tests;

public class StartTests
{
    [Fact]
    public void CreateDatabase_creates_tables_view_and_configuration_rows_once()
    {
        using var dbContext = Erp.Db();
        Program.CreateDatabase();

        // The counts are exact, so any duplicated configuration row fails the test.
        Assert.Equal(7, dbContext.PdfTemplates.Count());
        Assert.Equal("2*L+2*W+50", dbContext.FefcoBoxes.Single(x => x.Code == "0201").SheetLengthExpression);
        Assert.Equal(3, dbContext.Costs.Count());
        var request = Erp.Add(new PurchaseRequest { DocumentNumber = "DELETED", IsDeleted = true });
        // The views context has its own connection string, and the deleted request must be missing
        // from the editable list view.
        using var views = new ViewsDbContext(ConnectionStringsManager.SelectedViewsConnectionString);
        Assert.DoesNotContain(views.PurchaseRequestsEditableList, x => x.Id == request.Id);
    }

    [Fact]
    public async Task ChangeStatusNew_stores_the_status()
    {
        // The quote starts at status 1, so the change to 2 can be seen.
        var quote = Erp.Add(new Quote { CustomerId = Erp.Customer("CS1").Id, QuoteStatusId = 1 });

        var reply = await Erp.Send("Quote:changeStatusNew", new { main = new { quoteId = quote.Id, statusId = 2 } });

        // A successful change replies with exactly this JSON; an unknown quote id such as 999
        // gives success false and a message.
        Assert.Equal("{\"success\":true,\"data\":{}}", reply.ToJsonString());
        using var dbContext = Erp.Db();
        Assert.Equal(2, dbContext.Quotes.Find(quote.Id).QuoteStatusId);
        reply = await Erp.Send("Quote:changeStatusNew", new { main = new { quoteId = 999, statusId = 2 } });
        Assert.False((bool)reply["success"]);
        Assert.NotNull(reply["message"]);
    }

    [Fact]
    public async Task SetCustomerIssueDateFromApp_stores_the_date()
    {
        var transaction = Erp.Add(new ProductTransaction { DocumentNumber = "ID1" });

        var reply = await Erp.Send("ProductTransaction:SetCustomerIssueDateFromApp",
            new { main = new { customerIssueDate = "2026-12-01", productTransactionId = transaction.Id } });

        Assert.True((bool)reply["data"]["update_succeded"]);
        // where_id joins the transaction id with the suffix -issueDate, e.g. 5-issueDate;
        // update_succeded is matched as the reply spells it.
        Assert.Equal($"{transaction.Id}-issueDate", (string)reply["data"]["where_id"]);
        using var dbContext = Erp.Db();
        Assert.Equal(new DateTime(2026, 12, 1), dbContext.ProductTransactions.Find(transaction.Id).CustomerIssueDate);
        reply = await Erp.Send("ProductTransaction:SetCustomerIssueDateFromApp",
            new { main = new { customerIssueDate = "2026-12-01", productTransactionId = 999 } });
        // An unknown transaction id gives update_succeded false.
        Assert.False((bool)reply["data"]["update_succeded"]);
    }
}
