/*
 * Shapes of incoming socket payloads, deserialized from the event's first argument; the lower-case
 * names are the JSON keys. SocketRequest leaves main untyped next to company and username,
 * SocketSync<T> types main, and the estimate and quote requests are flat except FastEstimate,
 * which nests its box data under main.
 */
namespace RalsaNex.Utils;

public class SocketRequest
{
    public object main { get; set; }
    public string company { get; set; }
    public string username { get; set; }
}

public class SocketSync<T>
{
    public T main { get; set; }
}

public class SocketPdfBase64
{
    public object main { get; set; }
}

public class SocketRequestGetEstimate
{
    public int bomId { get; set; }
    public int quantity { get; set; }
    public int customerId { get; set; }
    public int? destinationId { get; set; }
    /// <summary>
    /// A string code; the tests send "A".
    /// </summary>
    public string costId { get; set; }
}

public class SocketRequestDeleteEstimate
{
    public int estimateId { get; set; }
}

public class SocketRequestFastEstimate
{
    /// <summary>
    /// Box dimensions and quality travel nested here, not at the top level.
    /// </summary>
    public FastEstimateRequest main { get; set; }
    public string username { get; set; }
    public string company { get; set; }
}

public class FastEstimateRequest
{
    public int customerId { get; set; }
    public int productionQualityId { get; set; }
    public decimal width { get; set; }
    public decimal length { get; set; }
    public decimal height { get; set; }
    public int fefcoboxId { get; set; }
    public int quantity { get; set; }
}

public class SocketRequestQuotePdf
{
    public int quoteId { get; set; }
}
