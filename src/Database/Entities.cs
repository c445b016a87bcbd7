/*
 * Defines the entity classes that ErpDatabaseContainer maps. Every class except the owned
 * BomDetail has an int Id that EF Core uses as the key by convention. Many classes carry an
 * IsDeleted flag that the shown queries filter on, so such rows are flagged and not removed.
 * Virtual navigations are filled on first access by lazy-loading proxies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using ERP.Domain.Estimates;
using Microsoft.EntityFrameworkCore;

namespace ERP.Database;

/// <summary>
/// Ties a product, a production quality and a FefcoBox to the measures in BomDetail; EstimateHub
/// reads FefcoBox and ProductionQuality and builds nothing while either is null.
/// </summary>
public class Bom
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public string Code { get; set; }
    public int? ProductId { get; set; }
    /// <summary>
    /// EF Core pairs ProductId with Product by name, so the id is the foreign key and is null when
    /// no product is linked.
    /// </summary>
    public virtual Product Product { get; set; }
    public int? CustomerId { get; set; }
    /// <summary>
    /// RequestQualityId has no navigation. ProductionQualityId pairs with ProductionQuality, but on
    /// a Bom made with new, setting the id does not fill the navigation.
    /// </summary>
    public int? RequestQualityId { get; set; }
    public int? ProductionQualityId { get; set; }
    public virtual ProductionQuality ProductionQuality { get; set; }
    public int? FefcoBoxId { get; set; }
    public virtual FefcoBox FefcoBox { get; set; }
    /// <summary>
    /// Starts non-null for a Bom created in code, so CalculateSheet can write into it at once.
    /// </summary>
    public virtual BomDetail BomDetail { get; set; } = new BomDetail();
}

/// <summary>
/// Owned type stored in Bom's table, with no key of its own; CalculateSheet fills the two sheet
/// values from the three box values.
/// </summary>
[Owned]
public class BomDetail
{
    public decimal? BoxInternalWidth { get; set; }
    public decimal? BoxInternalLength { get; set; }
    public decimal? BoxInternalHeight { get; set; }
    /// <summary>
    /// CanBuildEstimate needs both sheet values above zero; SheetArea multiplies them and divides
    /// by 1,000,000, counting null as 0.
    /// </summary>
    public decimal? SheetLength { get; set; }
    public decimal? SheetWidth { get; set; }
}

public class Product
{
    public int Id { get; set; }
    public string Code { get; set; }
    public string Description1 { get; set; }
    public string Description2 { get; set; }
    public string Description3 { get; set; }
    /// <summary>
    /// Two navigations to MeasureUnit with no id properties, so EF Core keeps a separate shadow
    /// foreign key for each.
    /// </summary>
    public virtual MeasureUnit MainMeasureUnit { get; set; }
    public virtual MeasureUnit AlternativeMeasureUnit { get; set; }
}

public class MeasureUnit
{
    public int Id { get; set; }
    public string Code { get; set; }
}

public class Order
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public string DocumentNumber { get; set; }
    public DateTime Date { get; set; }
    public int? CustomerId { get; set; }
    public virtual Customer Customer { get; set; }
    /// <summary>
    /// Null until SetConfirmationNumber assigns the highest existing number plus one.
    /// </summary>
    public int? ConfirmationNumber { get; set; }
}

public class SalesOrderRow
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public int SalesOrderId { get; set; }
    /// <summary>
    /// Makes SalesOrderId the foreign key for Order; by convention EF Core would otherwise look for
    /// OrderId.
    /// </summary>
    [ForeignKey(nameof(SalesOrderId))]
    public virtual Order Order { get; set; }
    public int RowNumber { get; set; }
    public virtual Product Product { get; set; }
    public virtual Certification Certification { get; set; }
    public decimal Quantity { get; set; }
    public decimal Price { get; set; }
    /// <summary>
    /// Lists start empty so a new row can take children. Charge and Delivery have no foreign key
    /// property, so their links back to this row are shadow properties.
    /// </summary>
    public virtual ICollection<Charge> Charges { get; set; } = new List<Charge>();
    public virtual ICollection<Delivery> Deliveries { get; set; } = new List<Delivery>();
}

public class Certification
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class Charge
{
    public int Id { get; set; }
}

public class Delivery
{
    public int Id { get; set; }
}

/// <summary>
/// Name is the value that PdfTemplate lookups compare with export types such as TripDocument,
/// Invoice and DDT.
/// </summary>
public class ComboBoxItem
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class PdfTemplate
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public int TypeId { get; set; }
    /// <summary>
    /// TypeId is the foreign key for TypeIdComboBoxItem, and the Name of that item also names the
    /// template's folder under the client PDF templates path.
    /// </summary>
    [ForeignKey(nameof(TypeId))]
    public virtual ComboBoxItem TypeIdComboBoxItem { get; set; }
}

public class AttachmentType
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string AbsoluteBasePath { get; set; }
}

public class Customer
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public string Code { get; set; }
    public int CustomerTypeId { get; set; }
    public string Name1 { get; set; }
    public string Name2 { get; set; }
    public string Name3 { get; set; }
    public string FiscalCode { get; set; }
    public string VatNumber { get; set; }
    public string PhoneNumber { get; set; }
    public string FaxNumber { get; set; }
    public string Email { get; set; }
    public string Cap { get; set; }
    public string Address { get; set; }
    public int CityId { get; set; }
    public decimal? Discount1 { get; set; }
    public decimal? Discount2 { get; set; }
    public decimal? CreditLimit { get; set; }
    public decimal? BankCreditLimit { get; set; }
    public decimal? ConaiCeiling { get; set; }
    public decimal? PalletMaxHeight { get; set; }
    public decimal? UnderTolerancePercent { get; set; }
    public decimal? OverTolerancePercent { get; set; }
    public string StandardLabelType { get; set; }
    public int? StandardLabelQuantity { get; set; }
    public int? CustomLabelQuantity { get; set; }
    public string CustomLabelType { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public decimal? Distance { get; set; }
    public int? SalesAgentId { get; set; }
    public int? SalesAgent2Id { get; set; }
    public int? StatisticalGroupId { get; set; }
    public int CurrencyId { get; set; }
    public int? CarriageTypeId { get; set; }
    public int? TransportTypeId { get; set; }
    public int? PaymentMethodId { get; set; }
    public int? DeadlineId { get; set; }
    /// <summary>
    /// CustomerSeries has no CustomerId, so EF Core links each entry to its customer through a
    /// shadow foreign key.
    /// </summary>
    public virtual ICollection<CustomerSeries> CustomerSeries { get; set; } = new List<CustomerSeries>();
}

public class CustomerSeries
{
    public int Id { get; set; }
    public int SeriesId { get; set; }
    public int? SalesAgentId { get; set; }
    public int? SalesAgent2Id { get; set; }
    public int? PaymentMethodId { get; set; }
    public int? DeadlineId { get; set; }
}

public class Currency
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public bool IsDefault { get; set; }
}

public class CarriageType
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
}

public class TransportType
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
}

public class PaymentMethod
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
}

public class Quote
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public int CustomerId { get; set; }
    public virtual Customer Customer { get; set; }
    public string CustomerReference { get; set; }
    public DateTime Date { get; set; }
    public DateTime? NoticeDate { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public decimal? Discount1 { get; set; }
    public decimal? Discount2 { get; set; }
    public int QuoteStatusId { get; set; }
    /// <summary>
    /// By convention, QuoteRow.QuoteId is the foreign key for these rows.
    /// </summary>
    public virtual ICollection<QuoteRow> QuoteRows { get; set; } = new List<QuoteRow>();
}

public class QuoteStatus
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public string Code { get; set; }
}

public class QuoteRow
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public int QuoteId { get; set; }
    public int RowNumber { get; set; }
    public int ProductId { get; set; }
    public virtual Product Product { get; set; }
    public string Description1 { get; set; }
    public string Description2 { get; set; }
    public string Description3 { get; set; }
    public decimal Quantity { get; set; }
    public decimal Price { get; set; }
    public decimal? Discount1 { get; set; }
    public decimal? Discount2 { get; set; }
    public int? DestinationId { get; set; }
    public int? EstimateId { get; set; }
    public bool IsClosed { get; set; }
}

public class Trip
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public string DocumentNumber { get; set; }
    public DateTime Date { get; set; }
    /// <summary>
    /// ProductTransaction.TripId is nullable, so a transaction may belong to no trip; a Rows
    /// element in an export template can walk this collection.
    /// </summary>
    public virtual ICollection<ProductTransaction> ProductTransactions { get; set; } = new List<ProductTransaction>();
}

public class ProductTransaction
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public string DocumentNumber { get; set; }
    public string InvoiceNumber { get; set; }
    public DateTime? CustomerIssueDate { get; set; }
    public int? TripId { get; set; }
    public int? CustomerId { get; set; }
    public virtual Customer Customer { get; set; }
}

public class PurchaseRequest
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public string DocumentNumber { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Compared with each rule's MaxAmount when deciding whether a validation is allowed.
    /// </summary>
    public decimal Amount { get; set; }
    public int InChargeUserId { get; set; }
    /// <summary>
    /// Null until a rule at the highest level is validated; then it holds the validating user.
    /// </summary>
    public int? GrantingUserId { get; set; }
}

public class PurchaseValidationRule
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// Rules are handled in ascending Level. The lowest level with a rule not yet validated is the
    /// open one, and several rules may share a level.
    /// </summary>
    public int Level { get; set; }
    /// <summary>
    /// Null lets the rule approve any amount.
    /// </summary>
    public decimal? MaxAmount { get; set; }
}

public class PurchaseValidation
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public int PurchaseRequestId { get; set; }
    public int PurchaseValidationRuleId { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// Holds Validated, Rejected or Notified. Rows are only appended, and for each rule the row
    /// with the highest Id is the status that counts.
    /// </summary>
    public string Status { get; set; }
}

public class Estimate
{
    public int Id { get; set; }
    public bool IsDeleted { get; set; }
    public int BomId { get; set; }
    public DateTime Date { get; set; }
    public int Quantity { get; set; }
    public int CustomerId { get; set; }
    public int? DestinationId { get; set; }
    public int CostId { get; set; }
    public decimal Price { get; set; }
    public virtual ICollection<EstimateDetail> EstimateDetails { get; set; } = new List<EstimateDetail>();
    /// <summary>
    /// Not stored, so it is null on estimates read from the database; CreateEstimatesDetails sets
    /// it so that GetPrice can read UnitCost.
    /// </summary>
    [NotMapped]
    public EstimatesBuilder Params { get; set; }
}

public class EstimateDetail
{
    public int Id { get; set; }
    public int EstimateId { get; set; }
    public string Name { get; set; }
    public decimal Amount { get; set; }
}

public class FefcoBox
{
    public int Id { get; set; }
    public string Code { get; set; }
    /// <summary>
    /// DataTable expressions over the columns L, W and H, which CalculateSheet fills with the box's
    /// inner length, width and height.
    /// </summary>
    public string SheetLengthExpression { get; set; }
    public string SheetWidthExpression { get; set; }
}

public class ProductionQuality
{
    public int Id { get; set; }
    public string Code { get; set; }
    /// <summary>
    /// Added to the summed CostPerSquareMeter of all summary details to form UnitCost.
    /// </summary>
    public decimal PricePerSquareMeter { get; set; }
}

public class SummaryStructureDetail
{
    public int Id { get; set; }
    public string Name { get; set; }
    public decimal CostPerSquareMeter { get; set; }
}

public class Cost
{
    public int Id { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// A percentage: 25 makes the price UnitCost × 1.25.
    /// </summary>
    public decimal MarkupPercent { get; set; }
}

public class BomProject
{
    public int Id { get; set; }
    public string Code { get; set; }
    public string Description { get; set; }
    public int CustomerId { get; set; }
}

public class Prototype
{
    public int Id { get; set; }
    public string Code { get; set; }
    public string Description { get; set; }
    public int BomId { get; set; }
}
