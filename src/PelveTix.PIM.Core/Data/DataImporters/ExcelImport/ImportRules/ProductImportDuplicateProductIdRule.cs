/*
 * Finds product ids repeated across the whole import. Within each row, only the first cell keyed
 * product_internal_id counts. Its value is trimmed and tracked in one set for the whole run, and
 * the set ignores case. Rows without that cell or with a blank value are skipped.
 */
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.ImportRules;

public class ProductImportDuplicateProductIdRule : IProductImportValidationRule
{
    private readonly ProductImportValidationContext _productImportValidationContext;

    public ProductImportDuplicateProductIdRule(ProductImportValidationContext productImportValidationContext)
    {
        _productImportValidationContext = productImportValidationContext;
    }

    public IEnumerable<ProductImportValidationError> Validate()
    {
        // The set is created inside the iterator, so each enumeration starts fresh.
        var seenProductIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var row in _productImportValidationContext.ReadResult.Rows)
        {
            var productIdCell = row.Cells.FirstOrDefault(x =>
                string.Equals(x.FieldKey, "product_internal_id", StringComparison.OrdinalIgnoreCase));

            if (productIdCell == null)
            {
                continue;
            }

            var productId = productIdCell.Value?.Trim();

            if (string.IsNullOrWhiteSpace(productId))
            {
                continue;
            }

            // Add returns false for a repeat, so the first occurrence passes and every later one
            // errors at its own cell. For example, "ab1" in one row and " AB1 " in a later row
            // flag the later row with productId "AB1".
            if (!seenProductIds.Add(productId))
            {
                yield return new ProductImportValidationError
                {
                    ErrorCode = "DuplicateProductId",
                    Message = $"ProductId '{productId}' exists more than once in the import file.",
                    FieldKey = productIdCell.FieldKey,
                    RowNumber = productIdCell.RowNumber,
                    ColumnNumber = productIdCell.ColumnNumber,
                    CellAddress = productIdCell.CellAddress
                };
            }
        }
    }
}
