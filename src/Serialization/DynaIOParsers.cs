/*
 * Turns view rows and validation-rule wrappers into anonymous objects for socket replies. Purchase
 * request rows keep their source member names, while rule entries get their own camelCase names
 * and work out canValidate against the amount passed in.
 */
using ERP.Core.ViewModels.PurchaseValidationRules;
using ERP.Database.Views;

namespace ERP.Serialization.DynaIO.Parsers;

public static class PurchaseRequestDynaIOParser
{
    public static object Encode(PurchaseRequestsEditableList row) =>
        new { row.Id, row.DocumentNumber, row.Description, row.Amount, row.InChargeUserId, row.GrantingUserId };
}

public static class PurchaseValidationRulesWrapperDynaIOParser
{
    public static object Encode(PurchaseValidationRuleWrapper wrapper, decimal amount) => new
    {
        ruleId = wrapper.ParsedPurchaseValidationRule.Id,
        userId = wrapper.ParsedPurchaseValidationRule.UserId,
        level = wrapper.ParsedPurchaseValidationRule.Level,
        status = wrapper.Status,
        canValidate = wrapper.CanValidate(amount),
        canReject = wrapper.CanReject()
    };
}
