/*
 * Tests the purchase request approval messages: each test stores requests with Erp.Add, drives
 * them with Erp.Send using a message name, the request id and the acting user, then checks the
 * reply, the rules list or the stored validation rows. The rules added once for the class give
 * every test the same two-level chain, user 7 and then user 8.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ERP.Database;
using Xunit;

namespace RalsaNex.Tests;

public class PurchaseRequestTests
{
    /// <summary>
    /// Runs once for the class, so every test sees user 7 at level 1 with no amount limit and user
    /// 8 at level 2 capped at 1000.
    /// </summary>
    static PurchaseRequestTests()
    {
        Erp.Add(new PurchaseValidationRule { UserId = 7, Level = 1 });
        Erp.Add(new PurchaseValidationRule { UserId = 8, Level = 2, MaxAmount = 1000 });
    }

    /// <summary>
    /// User 7 is in charge unless told otherwise; the tests pass on the Id of the entity that
    /// Erp.Add returns.
    /// </summary>
    private static PurchaseRequest Request(decimal amount, int inChargeUserId = 7) =>
        Erp.Add(new PurchaseRequest { DocumentNumber = "RDA", Description = "Carta", Amount = amount, InChargeUserId = inChargeUserId });

    /// <summary>
    /// Asks as user 7; objectModels holds JSON strings, and each is parsed into a node.
    /// </summary>
    private static async Task<JsonNode[]> Rules(int purchaseRequestId) =>
        (await Erp.Send("RDA:getPurchaseReuquestsValidationRulesList", purchaseRequestId, 7))["objectModels"].AsArray()
            .Select(x => JsonNode.Parse((string)x)).ToArray();

    /// <summary>
    /// Ordering by Id keeps insertion order, so 7's row comes before 8's, e.g. "7 Validated".
    /// </summary>
    private static string[] Validations(int purchaseRequestId)
    {
        using var dbContext = Erp.Db();
        return dbContext.PurchaseValidations.Where(x => x.PurchaseRequestId == purchaseRequestId).OrderBy(x => x.Id)
            .Select(x => x.UserId + " " + x.Status).ToArray();
    }

    [Fact]
    public async Task GetPurchaseRequestsList_lists_the_open_requests_of_the_user()
    {
        // Of user 70's three requests, the one with a granting user and the one with a validation
        // row are left out, leaving only open.
        var open = Request(100, 70);
        Erp.Add(new PurchaseRequest { InChargeUserId = 70, GrantingUserId = 8 });
        var validated = Request(100, 70);
        Erp.Add(new PurchaseValidation { PurchaseRequestId = validated.Id, Status = "Notified" });

        var reply = await Erp.Send("RDA:getPurchaseRequestsList", 70);

        Assert.Equal(open.Id, (int)JsonNode.Parse((string)reply["serializedPurchaseRequestsArray"].AsArray().Single())["Id"]);
        Assert.Equal(("C01", 70), ((string)reply["CompanyCode"], (int)reply["userId"]));
    }

    [Fact]
    public async Task GetValidationRulesList_tells_whose_turn_it_is_within_their_limit()
    {
        var request = Request(1500);

        var rules = await Rules(request.Id);
        Assert.Equal(new[] { (7, 1, true), (8, 2, false) }, rules.Select(x => ((int)x["userId"], (int)x["level"], (bool)x["canValidate"])));

        // After 7 validates it is 8's turn, but 1500 is above 8's limit of 1000, so 8 may reject
        // and not validate.
        await Erp.Send("RDA:validatePurchaseRequest", request.Id, 7);
        rules = await Rules(request.Id);

        Assert.Equal("Validated", (string)rules[0]["status"]);
        Assert.Equal((false, true), ((bool)rules[1]["canValidate"], (bool)rules[1]["canReject"]));
    }

    [Fact]
    public async Task ValidatePurchaseRequest_validates_in_turn_and_grants_on_the_last_level()
    {
        var request = Request(500);

        // User 8 acts out of turn: the reply says answer and no row is stored, as the final list
        // shows.
        var reply = await Erp.Send("RDA:validatePurchaseRequest", request.Id, 8);
        await Erp.Send("RDA:validatePurchaseRequest", request.Id, 7);
        await Erp.Send("RDA:validatePurchaseRequest", request.Id, 8);

        Assert.Equal("answer", (string)reply["status"]);
        Assert.Equal(new[] { "7 Validated", "8 Validated" }, Validations(request.Id));
        using var dbContext = Erp.Db();
        // 500 is within 8's limit, so validation at the last level sets 8 as granting user.
        Assert.Equal(8, dbContext.PurchaseRequests.Find(request.Id).GrantingUserId);
    }

    [Fact]
    public async Task RejectPurchaseRequest_stops_every_validation()
    {
        var request = Request(500);

        // 8's out-of-turn rejection stores nothing; 7's rejection then stops validation at every
        // level.
        await Erp.Send("RDA:rejectPurchaseRequest", request.Id, 8);
        await Erp.Send("RDA:rejectPurchaseRequest", request.Id, 7);

        Assert.Equal(new[] { "7 Rejected" }, Validations(request.Id));
        Assert.All(await Rules(request.Id), x => Assert.False((bool)x["canValidate"]));
    }

    [Fact]
    public async Task NotifyPurchaseRequest_notifies_the_current_level_once()
    {
        var request = Request(500);

        // Only the current level's notification is stored, and 7's repeat adds no second row.
        await Erp.Send("RDA:notifyPurchaseRequest", request.Id, 8);
        await Erp.Send("RDA:notifyPurchaseRequest", request.Id, 7);
        await Erp.Send("RDA:notifyPurchaseRequest", request.Id, 7);

        Assert.Equal(new[] { "7 Notified" }, Validations(request.Id));
    }
}
