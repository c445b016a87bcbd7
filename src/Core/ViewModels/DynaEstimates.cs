/*
 * Drives building a cost estimate for a new Bom. The view model owns one ErpDatabaseContainer
 * until Dispose. It fills the sheet size from a chosen FefcoBox, checks that the sheet size and
 * production quality are set, and then wraps a fresh EstimatesBuilder in an
 * EstimatesBuilderViewModel for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ERP.Core.Models;
using ERP.Core.ViewModels.DynaEstimates;
using ERP.Database;
using ERP.Domain.DatabaseContextManager;
using ERP.Domain.Estimates;

namespace ERP.Core.ViewModels.DynaEstimates
{
    public class EstimatesBuilderViewModel
    {
        public EstimatesBuilderViewModel(EstimatesBuilder estimatesBuilder)
        {
            EstimatesBuilder = estimatesBuilder;
        }

        public EstimatesBuilder EstimatesBuilder { get; }
        public List<SummaryStructureDetail> SummaryStructureDetails => EstimatesBuilder.SummaryStructureDetails;
    }
}

namespace ERP.Core.ViewModels.DynaEstimates.CasesLightEstimates
{
    public class CasesLightEstimatesViewModel : IDisposable
    {
        public ErpDatabaseContainer DbContext { get; } = new ErpDatabaseContainer(ConnectionStringsManager.SelectedConnectionString);
        public BomModel BomModel { get; } = new BomModel(new Bom());
        public int FefcoBoxId { get; set; }
        public EstimatesBuilderViewModel EstimatesBuilderViewModel { get; private set; }

        public void CalculateFefcoExpressions()
        {
            // If FefcoBoxId matches no row, the sheet measures stay as they are.
            var fefcoBox = DbContext.FefcoBoxes.Find(FefcoBoxId);
            if (fefcoBox != null)
            {
                EstimatesBuilder.CalculateSheet(BomModel.Entity.BomDetail, fefcoBox);
            }
        }

        /// <summary>
        /// Null sheet measures compare as false, so this check fails until both measures have been
        /// set above zero.
        /// </summary>
        public bool CanBuildEstimate() =>
            BomModel.Entity.BomDetail.SheetLength > 0 && BomModel.Entity.BomDetail.SheetWidth > 0 &&
            DbContext.ProductionQualities.Any(x => x.Id == BomModel.ProductionQualityId);

        public void BuildEstimate()
        {
            // This Bom is built with new and not by EF, so ProductionQuality has to be assigned
            // explicitly before UnitCost can read it.
            BomModel.Entity.ProductionQuality = DbContext.ProductionQualities.Find(BomModel.ProductionQualityId);
            var estimatesBuilder = new EstimatesBuilder(BomModel.Entity, DbContext.SummaryStructureDetails.OrderBy(x => x.Id).ToList());
            // Seeds the builder with a single empty estimate.
            estimatesBuilder.EstimateModels.Add(new EstimateModel(new Estimate()));
            EstimatesBuilderViewModel = new EstimatesBuilderViewModel(estimatesBuilder);
        }

        public void Dispose() => DbContext.Dispose();
    }
}
