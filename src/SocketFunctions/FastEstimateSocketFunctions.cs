/*
 * Runs a light case estimate from the dimensions, quality, customer, box id and quantity in the
 * request. A CasesLightEstimatesViewModel is filled and evaluated on a worker thread, and the
 * first estimate it builds gets the requested quantity and a fixed cost. Each summary pool's value
 * and the price are collected into a dictionary. The reply echoes some request fields and carries
 * that dictionary, or null when no estimate could be built.
 */
using RalsaNex.Utils;
using ERP.Core.Models;
using ERP.Core.ViewModels.DynaEstimates.CasesLightEstimates;
using ERP.Database;
using ERP.Domain.Utilities.MathExtensions;
using SocketIOClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RalsaNex.SocketFunctions
{
    class FastEstimateSocketFunctions
    {
        internal static async Task Calculate(IEventContext response, string eventName)
        {
            var socketRequest = response.GetValue<SocketRequestFastEstimate>(0);

            // Task.Run keeps the synchronous view-model work off the socket handler, and the view
            // model is disposed inside that work.
            var result = await Task.Run(() =>
            {
                using (var viewModel = new CasesLightEstimatesViewModel())
                {
                    viewModel.BomModel.CustomerId = socketRequest.main.customerId;
                    viewModel.BomModel.RequestQualityId = socketRequest.main.productionQualityId;
                    // The one productionQualityId from the request sets both the requested and the
                    // production quality.
                    viewModel.BomModel.ProductionQualityId = socketRequest.main.productionQualityId;
                    viewModel.BomModel.Entity.BomDetail.BoxInternalWidth = socketRequest.main.width;
                    viewModel.BomModel.Entity.BomDetail.BoxInternalLength = socketRequest.main.length;
                    viewModel.BomModel.Entity.BomDetail.BoxInternalHeight = socketRequest.main.height;
                    viewModel.FefcoBoxId = socketRequest.main.fefcoboxId;
                    // Expressions are computed after the dimensions and box id are set, and before
                    // CanBuildEstimate decides whether to build.
                    viewModel.CalculateFefcoExpressions();

                    if (viewModel.CanBuildEstimate())
                    {
                        viewModel.BuildEstimate();
                    }

                    // When no builder exists or it produced no estimate, the lambda returns null
                    // and the reply still goes out with object5 set to null.
                    if (viewModel.EstimatesBuilderViewModel != null &&
                        viewModel.EstimatesBuilderViewModel.EstimatesBuilder.EstimateModels.Any())
                    {
                        var estimate = viewModel.EstimatesBuilderViewModel
                            .EstimatesBuilder.EstimateModels.First();
                        estimate.Entity.Quantity = socketRequest.main.quantity;

                        // The cost is always CostModel.CostBId here, unlike the estimate Get
                        // handler, which takes it from settings.
                        estimate.Entity.CostId = CostModel.CostBId;

                        viewModel.EstimatesBuilderViewModel.EstimatesBuilder.CreateEstimatesDetails(estimate);

                        var dico = new Dictionary<string,object>();
                        var vaSummary = EstimateModel.GetVaSummary(estimate);
                        // Each summary pool is paired with the VA summary entry at the same
                        // position, so vaSummary needs at least as many entries as there are
                        // pools. Pool names must be unique, since Dictionary.Add throws on a
                        // repeated key.
                        foreach (var pool in viewModel.EstimatesBuilderViewModel
                                         .SummaryStructureDetails)
                        {
                            int index = viewModel.EstimatesBuilderViewModel
                                .SummaryStructureDetails.IndexOf(pool);

                            var currentVa = vaSummary.ElementAt(index);
                            dico.Add(pool.Name, currentVa);

                        }

                        // The price is added under "PriceResult" after the pools, so no pool may
                        // use that name.
                        dico.Add("PriceResult",estimate.GetPrice(viewModel.DbContext));

                        return dico;
                    }

                    return null;
                }
            });

            // This reply is not wrapped in SocketResponse. It is an anonymous object with a fixed
            // "answer" marker, the username, company and box id from the request, and the result.
            await response.SendAckDataAsync(new { object1 = "answer", object2 = socketRequest.username, object3 = socketRequest.company, object4 = socketRequest.main.fefcoboxId, object5 = result });
        }
    }
}
