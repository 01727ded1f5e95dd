/*
 * Yields a ProductIdRequired error for each row that has no cell keyed product_internal_id, or
 * whose first such cell is blank or whitespace. When the cell is missing, the error takes its row
 * number from the row, defaults the column to 1 and leaves the address null.
 */
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.ImportRules
{
    public class ProductImportRequiredProductIdRule : IProductImportValidationRule 
    {
        private readonly ProductImportValidationContext _productImportValidationContext;
        public ProductImportRequiredProductIdRule(ProductImportValidationContext productImportValidationContext)
        {
            _productImportValidationContext = productImportValidationContext;
        }

        public IEnumerable<ProductImportValidationError> Validate()
        {
            foreach (var row in _productImportValidationContext.ReadResult.Rows)
            {
                var productIdCell = row.Cells.FirstOrDefault(x =>
                    string.Equals(x.FieldKey, "product_internal_id", StringComparison.OrdinalIgnoreCase));

                // Only the first matching cell is looked at, so a blank first cell fails even if a
                // later cell with the same key has a value.
                if (productIdCell == null || string.IsNullOrWhiteSpace(productIdCell.Value))
                {
                    yield return new ProductImportValidationError
                    {
                        ErrorCode = "ProductIdRequired",
                        Message = "ProductId is required.",
                        FieldKey = "product_internal_id",
                        RowNumber = productIdCell?.RowNumber ?? row.RowNumber,
                        ColumnNumber = productIdCell?.ColumnNumber ?? 1,
                        CellAddress = productIdCell?.CellAddress
                    };
                }
            }
        }
    }
}
