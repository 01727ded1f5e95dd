/*
 * Outcome of an import. IsValid is true exactly when Errors is empty, whichever factory built the
 * result. Failed leaves ImportedRows at 0, and Success sets only the count.
 */
namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

public class ProductImportResult
{
    public bool IsValid => !Errors.Any();

    public List<ProductImportValidationError> Errors { get; set; } = new();

    public int ImportedRows { get; set; }

    public static ProductImportResult Failed(
        List<ProductImportValidationError> errors)
    {
        return new ProductImportResult
        {
            Errors = errors
        };
    }

    public static ProductImportResult Success(
        int importedRows)
    {
        return new ProductImportResult
        {
            ImportedRows = importedRows
        };
    }
}
