/*
 * Reports field keys that occur more than once within the same row, comparing keys
 * case-insensitively and ignoring cells with blank keys. For example, cells keyed "SKU" and "sku"
 * in one row produce a single DuplicateFieldKey error.
 */
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.ImportRules;

public class ProductImportDuplicateHeaderRule : IProductImportValidationRule
{
    private readonly ProductImportValidationContext _context;

    public ProductImportDuplicateHeaderRule(ProductImportValidationContext context)
    {
        _context = context;
    }

    public IEnumerable<ProductImportValidationError> Validate()
    {
        foreach (var row in _context.ReadResult.Rows)
        {
            // Groups are per row, so the same key in different rows is never flagged here. The
            // case-insensitive grouping merges spellings that differ only in case.
            var duplicateFields = row.Cells
                .Where(x => !string.IsNullOrWhiteSpace(x.FieldKey))
                .GroupBy(x => x.FieldKey, StringComparer.OrdinalIgnoreCase)
                .Where(x => x.Count() > 1);

            foreach (var duplicateField in duplicateFields)
            {
                // The error is placed on the first cell of the group in row order. The later
                // duplicates get no separate error.
                var firstCell = duplicateField.First();

                yield return new ProductImportValidationError
                {
                    ErrorCode = "DuplicateFieldKey",
                    Message = $"FieldKey '{duplicateField.Key}' exists more than once in the row.",
                    FieldKey = firstCell.FieldKey,
                    RowNumber = firstCell.RowNumber,
                    ColumnNumber = firstCell.ColumnNumber,
                    CellAddress = firstCell.CellAddress
                };
            }
        }
    }
}
