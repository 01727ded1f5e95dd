/*
 * Checks each row's product id against the context's ExistingProductIds. The id comes from the
 * first cell keyed product_internal_id and is trimmed. Rows without that cell or with a blank
 * value are skipped. Every row with an unknown id is reported, so a missing id repeated in several
 * rows gives one error per row.
 */
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.ImportRules;

public class ProductImportProductExistsRule : IProductImportValidationRule
{
    private readonly ProductImportValidationContext _context;

    public ProductImportProductExistsRule(ProductImportValidationContext context)
    {
        _context = context;
    }

    public IEnumerable<ProductImportValidationError> Validate()
    {
        foreach (var row in _context.ReadResult.Rows)
        {
            var productIdCell = row.Cells.FirstOrDefault(x =>
                string.Equals(x.FieldKey, "product_internal_id", StringComparison.OrdinalIgnoreCase));

            if (productIdCell == null || string.IsNullOrWhiteSpace(productIdCell.Value))
            {
                continue;
            }

            var productId = productIdCell.Value.Trim();

            // How case is compared depends on the collection held in the context.
            if (!_context.ExistingProductIds.Contains(productId))
            {
                // Value holds the trimmed id rather than the raw cell text.
                yield return new ProductImportValidationError
                {
                    ErrorCode = "ProductNotFound",
                    Message = $"Product '{productId}' could not be found.",
                    FieldKey = productIdCell.FieldKey,
                    Value = productId,
                    RowNumber = productIdCell.RowNumber,
                    ColumnNumber = productIdCell.ColumnNumber,
                    CellAddress = productIdCell.CellAddress
                };
            }
        }
    }
}
