using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Importers;

/// <summary>
/// Writes validated, mapped import rows to the tenant's existing products.
/// </summary>
public interface IProductImportImporter
{
    Task<ProductImportResult> ImportAsync(List<ProductImportRow> rows, string tenantId, CancellationToken cancellationToken = default);
}
