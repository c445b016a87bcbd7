/*
 * Flat data shape for a lead record with address, contact, credit, labelling, location and
 * reference ids, named as its JSON keys.
 */
namespace RalsaNex.Utils.entities;

public class LeadSchema
{
    public string name1 { get; set; }
    public string name2 { get; set; }
    public string name3 { get; set; }
    public string fiscalCode { get; set; }
    public string vatNumber { get; set; }
    public string phoneNumber { get; set; }
    public string faxNumber { get; set; }
    public string email { get; set; }
    public string cap { get; set; }
    public string address { get; set; }
    /// <summary>
    /// Every numeric field is nullable, so a key missing from the JSON stays null instead of
    /// becoming zero; a zero therefore means an explicit zero.
    /// </summary>
    public int? cityId { get; set; }
    public decimal? discount1 { get; set; }
    public decimal? discount2 { get; set; }
    public decimal? creditLimit { get; set; }
    public decimal? bankCreditLimit { get; set; }
    public decimal? conaiCeiling { get; set; }
    public decimal? palletMaxHeight { get; set; }
    public decimal? underTolerancePercent { get; set; }
    public decimal? overTolerancePercent { get; set; }
    public string standardLabelType { get; set; }
    public int? standardLabelQuantity { get; set; }
    public int? customLabelQuantity { get; set; }
    public string customLabelType { get; set; }
    /// <summary>
    /// Coordinates are double while the money and percentage fields are decimal.
    /// </summary>
    public double? latitude { get; set; }
    public double? longitude { get; set; }
    public decimal? distance { get; set; }
    public int? salesAgentId { get; set; }
    public int? salesAgent2Id { get; set; }
    public int? customerStatisticalGroupId { get; set; }
    public int? currencyId { get; set; }
    public int? seriesId { get; set; }
}
