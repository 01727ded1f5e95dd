using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Importers;

// SKELETON
public class ProductImportImporter : IProductImportImporter
{
    public Task<ProductImportResult> ImportAsync(List<ProductImportRow> rows, string tenantId, CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException();
    }
}
