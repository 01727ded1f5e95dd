/*
 * Checks each non-blank cell of an importable, non-identity schema field against that field's data
 * type. It yields one InvalidDataType error per failing cell, carrying the cell's key, value and
 * position. Cells with a blank key, or a key not in the schema, are skipped. Errors are produced
 * lazily, so the checking happens only when the caller enumerates the result.
 */
using System.Globalization;
using PelveTix.Auth.Contract.Types;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.ImportRules;

public class ProductImportDataTypeRule : IProductImportValidationRule
{
    private readonly ProductImportValidationContext _context;

    public ProductImportDataTypeRule(
        ProductImportValidationContext context)
    {
        _context = context;
    }

    public IEnumerable<ProductImportValidationError> Validate()
    {
        foreach (var row in _context.ReadResult.Rows)
        {
            foreach (var cell in row.Cells)
            {
                // Blank field keys come from blank header cells that the reader still kept as
                // columns.
                if (string.IsNullOrWhiteSpace(cell.FieldKey))
                {
                    continue;
                }

                var field =
                    _context.SchemaDefinition
                        .GetByFieldKey(
                            cell.FieldKey);

                if (field == null)
                {
                    continue;
                }

                if (field.IsIdentity ||
                    !field.IsImportable)
                {
                    continue;
                }

                // empty values skipped
                if (string.IsNullOrWhiteSpace(cell.Value))
                {
                    continue;
                }

                if (!IsValidValue(cell.Value,
                        field))
                {
                    yield return new ProductImportValidationError
                    {
                        ErrorCode =
                            "InvalidDataType",

                        Message =
                            $"Field '{cell.FieldKey}' has invalid value '{cell.Value}' for datatype '{field.DataType}'.",

                        FieldKey =
                            cell.FieldKey,

                        Value =
                            cell.Value,

                        RowNumber =
                            cell.RowNumber,

                        ColumnNumber =
                            cell.ColumnNumber,

                        CellAddress =
                            cell.CellAddress
                    };
                }
            }
        }
    }

    private static bool IsValidValue(
        string value,        ImportFieldDefinition importFieldDefinition)
    {
        // Dropdowns with NUMBER data hold comma-separated ids, and each id must parse as an int.
        // So 1,2,3 passes and 1,,2 fails on its empty part, while 1, 2 passes because the Integer
        // style allows surrounding spaces. Dropdowns of any other data type fall through to the
        // whole-value check below.
        if (importFieldDefinition.FieldType == CustomFieldType.MultiDropDown ||
            importFieldDefinition.FieldType == CustomFieldType.DropDown)
        {
            if (importFieldDefinition.DataType ==
                CustomFieldDataType.NUMBER)
            {
                return value.Split(',')
                    .All(x =>
                        int.TryParse(
                            x,
                            NumberStyles.Integer,
                            CultureInfo.InvariantCulture,
                            out _));
            }
        }

        // STRING_WITH_SPECIAL_CHARS accepts anything, and a data type not listed here rejects
        // every non-blank value. DECIMAL allows thousands separators under the invariant culture,
        // so 1,234.5 passes. BOOLEAN accepts only true or false in any letter case. DATE and
        // DATETIME share the same parse, so a value that includes a time also passes for DATE.
        return importFieldDefinition.DataType switch
        {
            CustomFieldDataType.STRING_WITH_SPECIAL_CHARS =>
                true,

            CustomFieldDataType.NUMBER =>
                int.TryParse(
                    value,
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture,
                    out _),

            CustomFieldDataType.DECIMAL =>
                decimal.TryParse(
                    value,
                    NumberStyles.Number,
                    CultureInfo.InvariantCulture,
                    out _),

            CustomFieldDataType.BOOLEAN =>
                bool.TryParse(
                    value,
                    out _),

            CustomFieldDataType.DATE =>
                DateTime.TryParse(
                    value,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out _),

            CustomFieldDataType.DATETIME =>
                DateTime.TryParse(
                    value,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out _),

            CustomFieldDataType.TIME =>
                TimeSpan.TryParse(
                    value,
                    CultureInfo.InvariantCulture,
                    out _),

            _ => false
        };
    }
}
