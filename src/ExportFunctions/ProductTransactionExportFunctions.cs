/*
 * Declares a class for product transaction exports; it has no members.
 */
using ERP.Core.Models;
using ERP.Database;
using ERP.Domain;
using ERP.Domain.Components.Exporter;
using ERP.Domain.DatabaseContextManager;
using Exporter = ERP.Domain.Components.Exporter.Exporter;

namespace RalsaNex.ExportFunctions
{
	class ProductTransactionExportFunctions
	{
	}
}
