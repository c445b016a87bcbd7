/*
 * Decides which purchase validation rules can be acted on for one purchase request, and records
 * each action. InitializeViewModel loads the request amount, the non-deleted rules ordered by
 * level and each rule's latest status, then wraps every rule with the current level. The wrapper's
 * checks use that snapshot, and each action inserts a new PurchaseValidation row through its own
 * context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.DatabaseContextManager;
using Microsoft.EntityFrameworkCore;

namespace ERP.Core.ViewModels.PurchaseValidationRules;

public class PurchaseValidationSequenceViewModel<T> where T : PurchaseRequest
{
    public decimal Amount { get; private set; }
    public List<PurchaseValidationRuleWrapper> PurchaseValidationRules { get; } = new List<PurchaseValidationRuleWrapper>();

    public async Task InitializeViewModel(int id)
    {
        using var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);
        Amount = (await dbContext.Set<T>().FirstAsync(x => x.Id == id)).Amount;
        var validations = await dbContext.PurchaseValidations.Where(x => x.PurchaseRequestId == id && !x.IsDeleted).OrderBy(x => x.Id).ToListAsync();
        var rules = await dbContext.PurchaseValidationRules.Where(x => !x.IsDeleted).OrderBy(x => x.Level).ToListAsync();
        // Validations are ordered by Id, so LastOrDefault picks each rule's newest status; a rule
        // with no validations maps to null.
        var statuses = rules.ToDictionary(x => x, x => validations.LastOrDefault(v => v.PurchaseValidationRuleId == x.Id)?.Status);
        // The current level is the level of the first rule, by level, that is not Validated.
        // Example: levels 1, 2 and 3 with level 1 Validated and level 2 Notified give 2. When
        // every rule is Validated it is null, and no rule is open.
        var currentLevel = rules.FirstOrDefault(x => statuses[x] != PurchaseValidationRuleWrapper.Validated)?.Level;
        var lastLevel = rules.LastOrDefault()?.Level;
        // Every rule at the highest level counts as last, and each call appends to the list.
        PurchaseValidationRules.AddRange(rules.Select(x => new PurchaseValidationRuleWrapper(x, statuses[x], currentLevel, x.Level == lastLevel)));
    }
}

public class PurchaseValidationRuleWrapper
{
    public const string Validated = "Validated";
    public const string Rejected = "Rejected";
    public const string Notified = "Notified";

    private readonly int? _currentLevel;
    private readonly bool _isLastLevel;

    public PurchaseValidationRuleWrapper(PurchaseValidationRule rule, string status, int? currentLevel, bool isLastLevel)
    {
        ParsedPurchaseValidationRule = rule;
        Status = status;
        _currentLevel = currentLevel;
        _isLastLevel = isLastLevel;
    }

    public PurchaseValidationRule ParsedPurchaseValidationRule { get; }
    public string Status { get; }

    /// <summary>
    /// Notified still counts as open; only Validated and Rejected close a rule.
    /// </summary>
    private bool IsOpen => ParsedPurchaseValidationRule.Level == _currentLevel && Status != Validated && Status != Rejected;

    /// <summary>
    /// Example: MaxAmount 1000 allows amounts up to 1000 and blocks 1500; a null MaxAmount sets no
    /// limit.
    /// </summary>
    public bool CanValidate(decimal amount) => IsOpen && (ParsedPurchaseValidationRule.MaxAmount == null || amount <= ParsedPurchaseValidationRule.MaxAmount);

    public bool CanReject() => IsOpen;

    /// <summary>
    /// The level comes from the caller, and only a rule with no status yet can be notified.
    /// </summary>
    public bool CanNotify(int level) => level == _currentLevel && Status == null;

    public Task Validate(int purchaseRequestId) => AddValidation(purchaseRequestId, Validated);

    public Task Reject(int purchaseRequestId) => AddValidation(purchaseRequestId, Rejected);

    public Task Notify(int purchaseRequestId) => AddValidation(purchaseRequestId, Notified);

    private async Task AddValidation(int purchaseRequestId, string status)
    {
        using var dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);
        var userId = SessionHandler.CurrentSession.UserId;
        dbContext.PurchaseValidations.Add(new PurchaseValidation
        {
            PurchaseRequestId = purchaseRequestId,
            PurchaseValidationRuleId = ParsedPurchaseValidationRule.Id,
            UserId = userId,
            Status = status
        });
        // Validating at the last level also records the user as the granting user, saved together
        // with the new row.
        if (status == Validated && _isLastLevel)
        {
            (await dbContext.PurchaseRequests.FindAsync(purchaseRequestId)).GrantingUserId = userId;
        }
        await dbContext.SaveChangesAsync();
    }
}
