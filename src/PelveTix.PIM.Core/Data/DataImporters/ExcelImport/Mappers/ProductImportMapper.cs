/*
 * Turns read rows into import rows. Each row's product id comes from its product_internal_id cell,
 * trimmed. Its field list keeps only cells whose key names an importable, non-identity schema
 * field, in column order.
 */
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Mappers;

public class ProductImportMapper
{
    public List<ProductImportRow> Map(
        ExcelImportReadResult readResult,
        ProductFieldSchema schema)
    {
        return readResult.Rows.Select(row =>
        {
            // With duplicate id columns the leftmost one wins, and a row without the column gets a
            // null id.
            var productInternalIdCell =
                row.Cells.FirstOrDefault(x =>
                    string.Equals(
                        x.FieldKey,
                        "product_internal_id",
                        StringComparison.OrdinalIgnoreCase));

            return new ProductImportRow
            {
                RowNumber = row.RowNumber,

                FriendlyId = productInternalIdCell?.Value?.Trim(),

                Fields = row.Cells
                    .Select(cell => MapCell(cell, schema))
                    .Where(x => x != null)
                    .ToList()
            };
        }).ToList();
    }

    /// <summary>
    /// Returns null for unknown, identity or non-importable fields so that the caller's filter
    /// drops them; with the shown schema, the product_internal_id column is identity and so never
    /// appears among the fields.
    /// </summary>
    private static ProductImportFieldValue MapCell(
        ExcelImportCell cell,
        ProductFieldSchema schema)
    {
        var field = schema.GetByFieldKey(cell.FieldKey);

        if (field == null)
        {
            return null;
        }

        if (field.IsIdentity)
        {
            return null;
        }
        if (!field.IsImportable)
        {
            return null;
        }

        return new ProductImportFieldValue
        {
            FieldKey = cell.FieldKey,
            Value = cell.Value,
            Definition = field,
            RowNumber = cell.RowNumber,
            ColumnNumber = cell.ColumnNumber,
            CellAddress = cell.CellAddress
        };
    }
}
