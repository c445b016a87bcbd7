/*
 * Checks the estimate arithmetic through EstimatesBuilder directly, then through the Estimate:Get,
 * Estimate:Delete and FastEstimate:Calculate handlers against the shared test database. Replies
 * are success envelopes whose data the tests read, Get's data is itself a JSON string read back
 * with Newtonsoft, and failures report the message "somethingWentWrong".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ERP.Database;
using ERP.Domain.Estimates;
using Newtonsoft.Json;
using Xunit;

namespace RalsaNex.Tests;

public class EstimateTests
{
    [Fact]
    public void Sheet_and_unit_cost_follow_the_fefco_expressions_quality_and_pools()
    {
        var bom = new Bom
        {
            ProductionQuality = new ProductionQuality { PricePerSquareMeter = 0.6m },
            BomDetail = new BomDetail { BoxInternalLength = 300, BoxInternalWidth = 200, BoxInternalHeight = 150 }
        };

        // L=300, W=200, H=150: 2*300+2*200+50 = 1050 and 200+150+6 = 356.
        EstimatesBuilder.CalculateSheet(bom.BomDetail, new FefcoBox { SheetLengthExpression = "2*L+2*W+50", SheetWidthExpression = "W+H+6" });
        // The two pool entries add 0.1 and 0.06 per square meter on top of the quality's 0.6.
        var builder = new EstimatesBuilder(bom, new List<SummaryStructureDetail> { new() { CostPerSquareMeter = 0.1m }, new() { CostPerSquareMeter = 0.06m } });

        Assert.Equal((1050m, 356m), (bom.BomDetail.SheetLength, bom.BomDetail.SheetWidth));
        // 1.050 m × 0.356 m = 0.3738.
        Assert.Equal(0.3738m, builder.SheetArea);
        // 0.3738 × (0.6 + 0.1 + 0.06) = 0.3738 × 0.76 = 0.284088.
        Assert.Equal(0.284088m, builder.UnitCost);
    }

    [Fact]
    public async Task Get_stores_the_estimate_priced_with_the_requested_cost()
    {
        var bom = Erp.Bom("EG1");

        var reply = await Erp.Send("Estimate:Get", new { bomId = bom.Id, quantity = 1000, customerId = 1, destinationId = (int?)null, costId = "A" });

        // data holds a JSON string, not an object, so it is parsed a second time.
        var estimate = JsonConvert.DeserializeObject<Estimate>((string)reply["data"]);
        Assert.Equal(0.3693m, estimate.Price);
        Assert.Equal(new[] { "Stampa", "Fustellatura", "Incollatura" }, estimate.EstimateDetails.Select(x => x.Name));
        using var dbContext = Erp.Db();
        // The three detail rows are saved with the estimate, not only sent back.
        Assert.Equal(3, dbContext.Estimates.Find(estimate.Id).EstimateDetails.Count);
        var noBox = Erp.Bom("EG2", fefcoBoxId: null);
        // A BOM without a FEFCO box makes Get fail with the error envelope.
        reply = await Erp.Send("Estimate:Get", new { bomId = noBox.Id, quantity = 1000, customerId = 1, costId = "A" });
        Assert.Equal("somethingWentWrong", (string)reply["message"]);
    }

    [Fact]
    public async Task Delete_marks_the_estimate_deleted()
    {
        var estimate = Erp.Add(new Estimate { Quantity = 1 });

        var reply = await Erp.Send("Estimate:Delete", new { estimateId = estimate.Id });

        Assert.Equal(estimate.Id, (int)reply["data"]["estimateId"]);
        using var dbContext = Erp.Db();
        Assert.True(dbContext.Estimates.Find(estimate.Id).IsDeleted);
        // A second delete of an already deleted estimate fails.
        Assert.Equal("somethingWentWrong", (string)(await Erp.Send("Estimate:Delete", new { estimateId = estimate.Id }))["message"]);
    }

    [Fact]
    public async Task FastEstimate_prices_the_box_with_cost_B()
    {
        var quality = Erp.Add(new ProductionQuality { Code = "FQ", PricePerSquareMeter = 0.6m });
        // Only fefcoboxId changes between the two requests.
        JsonObject Request(int fefcoboxId) => new()
        {
            ["main"] = new JsonObject
            {
                ["customerId"] = 1, ["productionQualityId"] = quality.Id, ["width"] = 200, ["length"] = 300, ["height"] = 150,
                ["fefcoboxId"] = fefcoboxId, ["quantity"] = 1000
            },
            ["username"] = "u", ["company"] = "C01"
        };

        var reply = await Erp.Send("FastEstimate:Calculate", Request(1));

        Assert.Equal(new Dictionary<string, decimal> { ["Stampa"] = 29.904m, ["Fustellatura"] = 18.69m, ["Incollatura"] = 11.214m, ["PriceResult"] = 0.3409m },
            reply["object5"].Deserialize<Dictionary<string, decimal>>());
        // For box id 999 the reply has no object5 key, and the JsonNode indexer gives null.
        Assert.Null((await Erp.Send("FastEstimate:Calculate", Request(999)))["object5"]);
    }
}
