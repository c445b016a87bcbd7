/*
 * Each test seeds rows through Erp, sends an event that produces a PDF, decodes the base64 content
 * with Erp.PdfText and looks for expected text, then checks the exact error message for a bad
 * request. Messages differ between handlers, so each is compared as written. SendWithoutTemplate
 * hides a template's Body.xml for a single call to test the missing-template path, and fixed dates
 * keep the date text stable.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ERP.Database;
using ERP.Domain;
using Xunit;

namespace RalsaNex.Tests;

public class PdfTests
{
    [Fact]
    public async Task GetInternalBom_sends_the_bom_pdf()
    {
        Erp.Bom("IB1");

        // The PDF arrives as the first element of data.main.
        var reply = await Erp.Send("Bom:GetInternalBom", new { main = "IB1" });

        var pdf = Erp.PdfText(reply["data"]["main"][0]);
        Assert.Contains("Distinta base IB1", pdf);
        Assert.Contains("Scatola IB1", pdf);
        Assert.Contains("L 300.0 x W 200.0 x H 150.0", pdf);
        reply = await Erp.Send("Bom:GetInternalBom", new { main = "NONE" });
        Assert.Equal("Something went wrong", (string)reply["message"]);
    }

    [Fact]
    public async Task GetExternalBom_sends_the_external_pdf_with_the_code()
    {
        Erp.Bom("EB1");

        var reply = await Erp.Send("Bom:GetExternalBom", new { main = "EB1" });

        Assert.Equal("EB1", (string)reply["data"]["code"]);
        Assert.Contains("Scheda tecnica EB1", Erp.PdfText(reply["data"]["main"][0]));
    }

    private static async Task<JsonNode> SendWithoutTemplate(string type, string eventName, object request)
    {
        // type picks the template subfolder under the configured client PDF templates path.
        var body = Path.Combine(DynaAssetsManager.GetClientPdfTemplatesPath(), type, "Model", "Body.xml");
        // File.Move throws if Body.xml is absent, so the template must exist beforehand.
        File.Move(body, body + ".off");
        try
        {
            return await Erp.Send(eventName, request);
        }
        finally
        {
            // Restored in finally, so later tests see the template even when the call throws; this
            // relies on tests running one at a time.
            File.Move(body + ".off", body);
        }
    }

    [Fact]
    public async Task GetActiveBomPdfs_tells_whether_the_external_template_exists()
    {
        // internCheck reports whether the ExternalBom template exists: true normally, false while
        // its Body.xml is hidden.
        Assert.True((bool)(await Erp.Send("Bom:GetActiveBomPdfs", new { }))["data"]["internCheck"]);
        Assert.False((bool)(await SendWithoutTemplate("ExternalBom", "Bom:GetActiveBomPdfs", new { }))["data"]["internCheck"]);
    }

    [Fact]
    public async Task GetOrderStatus_sends_the_order_confirmation_and_numbers_it_once()
    {
        var order = Erp.Add(new Order { DocumentNumber = "ORD1", Date = new DateTime(2026, 12, 1), CustomerId = Erp.Customer("OC1").Id });
        Erp.Add(new SalesOrderRow { SalesOrderId = order.Id, RowNumber = 0, Product = new Product { Code = "ROW1" }, Quantity = 100 });
        Erp.Add(new SalesOrderRow { SalesOrderId = order.Id, RowNumber = 1, Product = new Product { Code = "ROW2" }, Quantity = 50 });
        var folder = Path.Combine(Erp.Folder, "confirmations");
        // The folder where the handler saves the confirmation as OrderConfirmation_{orderId}.pdf.
        Erp.Add(new AttachmentType { Name = "OrderConfirmation", AbsoluteBasePath = folder });

        // The order has two rows; "ORD1.1" and "ORD1.2" succeed, and "ORD1.9" below gets "Order
        // not found".
        var reply = await Erp.Send("Order:GetOrderStatus", new { main = "ORD1.1" });
        // A second request for the same order must not change its confirmation number.
        await Erp.Send("Order:GetOrderStatus", new { main = "ORD1.2" });

        var pdf = Erp.PdfText(reply["data"]["main"][0]);
        Assert.Contains("Conferma d'ordine n. 1", pdf);
        Assert.Contains("Cliente OC1", pdf);
        Assert.Contains("ROW1", pdf);
        Assert.Contains("ROW2", pdf);
        Assert.True(File.Exists(Path.Combine(folder, $"OrderConfirmation_{order.Id}.pdf")));
        using (var dbContext = Erp.Db())
        {
            // Still 1 after two requests, so the number is given once.
            Assert.Equal(1, dbContext.Orders.Find(order.Id).ConfirmationNumber);
        }
        reply = await Erp.Send("Order:GetOrderStatus", new { main = "ORD1.9" });
        Assert.Equal("Order not found", (string)reply["message"]);
    }

    [Fact]
    public async Task GetTripDocument_sends_the_trip_with_its_ddts()
    {
        var customerId = Erp.Customer("TC1").Id;
        var trip = Erp.Add(new Trip { DocumentNumber = "T1", Date = new DateTime(2026, 12, 2) });
        Erp.Add(new ProductTransaction { DocumentNumber = "DDT-T1-A", TripId = trip.Id, CustomerId = customerId });
        Erp.Add(new ProductTransaction { DocumentNumber = "DDT-T1-B", TripId = trip.Id, CustomerId = customerId });

        var reply = await Erp.Send("ProductTransaction:GetTripDocument", new { main = "T1" });

        Assert.Equal("T1", (string)reply["data"]["documentNumber"]);
        var pdf = Erp.PdfText(reply["data"]["content"][0]);
        // The trip date is printed as yyyy-MM-dd.
        Assert.Contains("Viaggio T1 del 2026-12-02", pdf);
        Assert.Contains("DDT DDT-T1-A", pdf);
        Assert.Contains("DDT DDT-T1-B", pdf);
        Assert.Equal("Not Found", (string)(await Erp.Send("ProductTransaction:GetTripDocument", new { main = "NONE" }))["message"]);
    }

    [Fact]
    public async Task GetInvoice_sends_the_invoice()
    {
        Erp.Add(new ProductTransaction { DocumentNumber = "DDT-F1", InvoiceNumber = "F1", CustomerId = Erp.Customer("FC1").Id });

        // The invoice request also carries company and username next to main.
        var reply = await Erp.Send("ProductTransaction:GetInvoice", new { main = "F1", company = "C01", username = "u" });

        Assert.Equal("F1", (string)reply["data"]["documentNumber"]);
        Assert.Contains("Fattura F1", Erp.PdfText(reply["data"]["content"][0]));
        reply = await Erp.Send("ProductTransaction:GetInvoice", new { main = "NONE", company = "C01", username = "u" });
        Assert.Equal("Something went wrong", (string)reply["message"]);
        reply = await SendWithoutTemplate("Invoice", "ProductTransaction:GetInvoice", new { main = "F1", company = "C01", username = "u" });
        Assert.Equal("Something went wrong", (string)reply["message"]);
    }

    [Fact]
    public async Task GetDDT_sends_the_ddt()
    {
        var ddt = Erp.Add(new ProductTransaction { DocumentNumber = "DDT-D1", CustomerId = Erp.Customer("DC1").Id });

        // main is the DDT id as a string, and the reply's documentNumber is that id as a number.
        var reply = await Erp.Send("ProductTransaction:GetDDT", new { main = ddt.Id.ToString() });

        Assert.Equal(ddt.Id, (int)reply["data"]["documentNumber"]);
        var pdf = Erp.PdfText(reply["data"]["content"][0]);
        Assert.Contains("DDT DDT-D1", pdf);
        Assert.Contains("Cliente DC1", pdf);
        // 999 is expected to match no DDT.
        Assert.Equal("Something went wrong", (string)(await Erp.Send("ProductTransaction:GetDDT", new { main = "999" }))["message"]);
        Assert.Equal("Something went wrong", (string)(await SendWithoutTemplate("DDT", "ProductTransaction:GetDDT", new { main = ddt.Id.ToString() }))["message"]);
    }

    [Fact]
    public async Task GetPdf_sends_the_quote_with_its_customer_and_rows()
    {
        var quote = Erp.Add(new Quote { CustomerId = Erp.Customer("QC1").Id, Date = new DateTime(2026, 12, 3) });
        Erp.Add(new QuoteRow { QuoteId = quote.Id, RowNumber = 1, Product = new Product { Code = "QROW1" }, Description1 = "Vassoio", Quantity = 10 });

        var reply = await Erp.Send("Quote:getPdf", new { quoteId = quote.Id });

        var pdf = Erp.PdfText(reply["data"]["content"][0]);
        // The quote number shown is its Id.
        Assert.Contains($"Offerta n. {quote.Id} del 2026-12-03", pdf);
        Assert.Contains("Cliente QC1", pdf);
        // Each row prints as row number, product code, description and quantity.
        Assert.Contains("1 QROW1 Vassoio 10", pdf);
    }
}
