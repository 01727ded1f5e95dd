/*
 * Reports fields that the schema defines but marks as not importable, skipping unknown keys and
 * identity fields. Each field key is reported at most once, using a list kept on the instance. The
 * error points at the column of the first cell found and names a row number one less than that
 * cell's RowNumber.
 */
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.ImportRules
{
    public class ProductImportNotImportableFieldRule : IProductImportValidationRule
    {
        private readonly ProductImportValidationContext _productImportValidationContext;
        /// <summary>
        /// This list is never cleared, so enumerating Validate again on the same instance reports
        /// nothing for keys already reported. Lookups use List.Contains, which compares strings
        /// case-sensitively, on the schema's FieldKey rather than the cell's.
        /// </summary>
        private List<string> _validatedFieldKeys = new List<string>();
        public ProductImportNotImportableFieldRule(ProductImportValidationContext productImportValidationContext)
        {
            _productImportValidationContext = productImportValidationContext;
        }

        public IEnumerable<ProductImportValidationError> Validate()
        {
            foreach (var row in _productImportValidationContext.ReadResult.Rows)
            {
                foreach (var cell in row.Cells)
                {
                    // The cell's value is never checked, so a cell is reported even when it is
                    // empty.
                    if (string.IsNullOrWhiteSpace(cell.FieldKey))
                    {
                        continue;
                    }

                    var fieldDefinition = _productImportValidationContext.SchemaDefinition.GetByFieldKey(cell.FieldKey);

                    if (fieldDefinition == null)
                    {
                        continue;
                    }

                    if (fieldDefinition.IsIdentity)
                    {
                        continue;
                    }

                    if (fieldDefinition.IsImportable)
                    {
                        continue;
                    }

                    if (_validatedFieldKeys.Contains(fieldDefinition.FieldKey))
                    {
                        continue;
                    }

                    _validatedFieldKeys.Add(fieldDefinition.FieldKey);

                    // Only the column is set here. RowNumber and CellAddress are left at their
                    // defaults.
                    yield return new ProductImportValidationError
                    {
                        ErrorCode = "FieldNotImportable",
                        Message = $"Field '{cell.FieldKey}' is not importable. Remove value in row {cell.RowNumber - 1}",
                        FieldKey = cell.FieldKey,
                        Value = cell.Value,
                        ColumnNumber = cell.ColumnNumber
                    };
                }
            }
        }
    }

}
