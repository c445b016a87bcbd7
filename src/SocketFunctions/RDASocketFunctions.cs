/*
 * Handles socket events for purchase request approval: listing a user's pending requests, listing
 * a request's validation rules, and validating, rejecting or notifying on a request for a user.
 * Each handler reads its arguments by position from the event, queries the views database and
 * replies through the event's acknowledgement. The per-request handlers first set the shared
 * static session to the caller's user. They then build and initialize a validation sequence view
 * model for the request id and look up the rule that belongs to that user. Replies are anonymous
 * objects, so their field names come from the local names used.
 */
using System;
using SocketIOClient;
using System.Collections.Generic;
using System.Linq;
using ERP.Database;
using ERP.Database.Views;
using Newtonsoft.Json;
using ERP.Core.ViewModels.PurchaseValidationRules;
using ERP.Serialization.DynaIO.Parsers;
using ERP.Domain.Components;
using ERP.Domain;
using ERP.Domain.DatabaseContextManager;
using System.Threading.Tasks;
using ERP.Domain.Helpers;
using RalsaNex.Utils;


namespace RalsaNex.SocketFunctions
{
    class RDASocketFunctions
    {

        internal static async Task getPurchaseRequestsList(IEventContext response)
        {
            var userId = response.GetValue<int>(0);
            using (var _dbContext = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString))
            {
                _dbContext.Configuration.LazyLoadingEnabled = true;
                using (var _viewsDBContext = new ERP.Database.Views.ViewsDbContext(ConnectionStringsManager.SelectedViewsConnectionString))
                {
                    _viewsDBContext.Configuration.LazyLoadingEnabled = true;

                    // Pending here means the user is in charge and no granting user is set yet.
                    var purchaseRequestsList = _viewsDBContext.PurchaseRequestsEditableList.Where(x => x.InChargeUserId == userId && x.GrantingUserId == null).ToList();
                    var serializedPurchaseRequestsArray = new List<string>();

                    if (purchaseRequestsList != null && purchaseRequestsList.Any())
                    {
                        // The list is already in memory, so the Any check runs as its own query
                        // against the main database for each request. It drops any request that
                        // has a non-deleted validation.
                        foreach (var purchase in purchaseRequestsList.Where(x => !_dbContext.PurchaseValidations.Any(y => y.PurchaseRequestId == x.Id && !y.IsDeleted)))
                        {
                            var purchaseEncoded = PurchaseRequestDynaIOParser.Encode(purchase);
                            // Each encoded request is serialized on its own, so the reply carries
                            // an array of JSON strings rather than nested objects.
                            var serializedPurchaseEncoded = JsonConvert.SerializeObject(purchaseEncoded);
                            serializedPurchaseRequestsArray.Add(serializedPurchaseEncoded);
                        }
                    }
                    
                    // Sent even when nothing matched, with an empty array. The property names
                    // serializedPurchaseRequestsArray, CompanyCode and userId come from these
                    // expressions.
                    await response.SendAckDataAsync(new[] { new { serializedPurchaseRequestsArray, TrayAssemblyHelper.CompanyCode, userId } });
                }
            }
        }

        internal static async Task getPurchaseRequestsValidationRulesList(IEventContext response)
        {
            // Argument 0 is the purchase request id and argument 1 the acting user, the same order
            // the validate, reject and notify handlers read.
            var purchaseRequestId = response.GetValue<int>(0);
            var userId = response.GetValue<int>(1);

            using (var _viewsDBContext = new ERP.Database.Views.ViewsDbContext(ConnectionStringsManager.SelectedViewsConnectionString))
            {
                _viewsDBContext.Configuration.LazyLoadingEnabled = true;
                // The views row is used only to check that the request exists; the view model
                // below loads the request by id.
                var purchase = _viewsDBContext.PurchaseRequestsEditableList.Where(x => x.Id == purchaseRequestId).FirstOrDefault();
                var objectModels = new List<string>();
                // Assigned before the existence check, so the shared session names this user even
                // when the request is not found.
                SessionHandler.CurrentSession = new Session { UserId = userId };
                if (purchase != null)
                {
                    var viewModel = new PurchaseValidationSequenceViewModel<PurchaseRequest>();
                    await viewModel.InitializeViewModel(purchaseRequestId);

                    foreach (var parsedRule in viewModel.PurchaseValidationRules)
                    {
                        // Each rule is encoded together with the view model's Amount and
                        // serialized to its own JSON string.
                        objectModels.Add(JsonConvert.SerializeObject(PurchaseValidationRulesWrapperDynaIOParser.Encode(parsedRule, viewModel.Amount)));
                    }
                    await response.SendAckDataAsync(new[] { new { objectModels, TrayAssemblyHelper.CompanyCode, userId, purchaseRequestId } });

                }
                else
                {
                    // The error response is sent as is, not wrapped in an array like the success
                    // reply.
                    await response.SendAckDataAsync(SocketResponse.error("Purchase request not found"));
                }
            }
        }
        internal static async Task validatePurchaseRequest(IEventContext response)
        {
            var purchaseRequestId = response.GetValue<int>(0);
            var userId = response.GetValue<int>(1);

            using (var _viewsDBContext = new ERP.Database.Views.ViewsDbContext(ConnectionStringsManager.SelectedViewsConnectionString))
            {
                _viewsDBContext.Configuration.LazyLoadingEnabled = true;
                var purchase = _viewsDBContext.PurchaseRequestsEditableList.Where(x => x.Id == purchaseRequestId).FirstOrDefault();
                SessionHandler.CurrentSession = new Session { UserId = userId };
                if (purchase != null)
                {
                    var viewModel = new PurchaseValidationSequenceViewModel<PurchaseRequest>();
                    await viewModel.InitializeViewModel(purchaseRequestId);
                    // Only the first rule whose parsed rule belongs to this user is considered.
                    // With none, nothing is validated.
                    var ruleForUserId = viewModel.PurchaseValidationRules.Where(x => x.ParsedPurchaseValidationRule.UserId == userId).FirstOrDefault();
                    if (ruleForUserId != null && ruleForUserId.CanValidate(viewModel.Amount))
                        await ruleForUserId.Validate(purchaseRequestId);
                    // The same answer is sent whether or not Validate ran, so the reply does not
                    // say if the user was allowed to validate.
                    await response.SendAckDataAsync(new[] { new { TrayAssemblyHelper.CompanyCode, userId, purchaseRequestId, status = "answer" } });


                }
                else
                {
                    await response.SendAckDataAsync(SocketResponse.error("Purchase request not found"));
                }
            }
            
        }
        internal static async Task rejectPurchaseRequest(IEventContext response)
        {
            var purchaseRequestId = response.GetValue<int>(0);
            var userId = response.GetValue<int>(1);

            using (var _viewsDBContext = new ERP.Database.Views.ViewsDbContext(ConnectionStringsManager.SelectedViewsConnectionString))
            {
                _viewsDBContext.Configuration.LazyLoadingEnabled = true;
                var purchase = _viewsDBContext.PurchaseRequestsEditableList.Where(x => x.Id == purchaseRequestId).FirstOrDefault();
                SessionHandler.CurrentSession = new Session { UserId = userId };
                if (purchase != null)
                {
                    var viewModel = new PurchaseValidationSequenceViewModel<PurchaseRequest>();
                    await viewModel.InitializeViewModel(purchaseRequestId);
                    var ruleForUserId = viewModel.PurchaseValidationRules.Where(x => x.ParsedPurchaseValidationRule.UserId == userId).FirstOrDefault();
                    // Rejection needs only CanReject, with no amount check, unlike validation.
                    if (ruleForUserId != null && ruleForUserId.CanReject())
                        await ruleForUserId.Reject(purchaseRequestId);
                    // As with validation, this reply is identical whether or not the rejection
                    // happened.
                    await response.SendAckDataAsync(new[] { new { TrayAssemblyHelper.CompanyCode, userId, purchaseRequestId, status = "answer" } });


                }
                else
                {
                    await response.SendAckDataAsync(SocketResponse.error("Purchase request not found"));
                }
            }
            
        }
        internal static async Task notifyPurchaseRequest(IEventContext response)
        {
            var purchaseRequestId = response.GetValue<int>(0);
            var userId = response.GetValue<int>(1);

            using (var _viewsDBContext = new ERP.Database.Views.ViewsDbContext(ConnectionStringsManager.SelectedViewsConnectionString))
            {
                _viewsDBContext.Configuration.LazyLoadingEnabled = true;
                var purchase = _viewsDBContext.PurchaseRequestsEditableList.Where(x => x.Id == purchaseRequestId).FirstOrDefault();
                SessionHandler.CurrentSession = new Session { UserId = userId };
                if (purchase != null)
                {
                    var viewModel = new PurchaseValidationSequenceViewModel<PurchaseRequest>();
                    await viewModel.InitializeViewModel(purchaseRequestId);
                    var ruleForUserId = viewModel.PurchaseValidationRules.Where(x => x.ParsedPurchaseValidationRule.UserId == userId).FirstOrDefault();
                    // Whether notifying is allowed is checked against the level of the user's own
                    // rule.
                    if (ruleForUserId != null && ruleForUserId.CanNotify(ruleForUserId.ParsedPurchaseValidationRule.Level))
                        await ruleForUserId.Notify(purchaseRequestId);
                    // Unlike the validate and reject replies, this payload is wrapped in
                    // SocketResponse.success inside the array.
                    await response.SendAckDataAsync(new[] { SocketResponse.success(new { TrayAssemblyHelper.CompanyCode, userId, purchaseRequestId, status = "answer" }) });


                }
                else
                {
                    await response.SendAckDataAsync(SocketResponse.error("Purchase request not found"));
                }
            }

        }
    }
}
