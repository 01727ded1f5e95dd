/*
 * Checks every importable custom drop-down cell in the imported rows against the options stored on
 * its field definition. Validate walks each row's cells, skips blank ones and fields the schema
 * does not mark as importable custom DropDown or MultiDropDown, then splits the cell text on
 * commas. A single-choice DropDown with more than one piece gets one error. The pieces are then
 * checked against option JSON that is parsed again for each cell by data type, so one cell can
 * yield both errors.
 */
using Newtonsoft.Json;
using System.Globalization;
using PelveTix.Auth.Contract.Types;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.ImportRules;

public class ProductImportDropDownValueRule : IProductImportValidationRule
{
    private readonly ProductImportValidationContext _context;

    public ProductImportDropDownValueRule(ProductImportValidationContext context)
    {
        _context = context;
    }

    /// <summary>
    /// This is an iterator, so nothing runs until the caller enumerates it, and it reads the
    /// context's rows and schema at that time.
    /// </summary>
    public IEnumerable<ProductImportValidationError> Validate()
    {
        foreach (var row in _context.ReadResult.Rows)
        {
            foreach (var cell in row.Cells)
            {
                if (string.IsNullOrWhiteSpace(cell.FieldKey) || string.IsNullOrWhiteSpace(cell.Value))
                {
                    continue;
                }

                var fieldDefinition = _context.SchemaDefinition.GetByFieldKey(cell.FieldKey);
                if (fieldDefinition == null || !fieldDefinition.IsImportable || !fieldDefinition.IsCustomField)
                {
                    continue;
                }

                if (!IsDropDownField(fieldDefinition))
                {
                    continue;
                }

                // The pieces are not trimmed, so "Red, Blue" gives "Red" and " Blue"; an empty
                // piece appears for input like "a,,b".
                var selectedValues = GetSelectedValues(cell.Value);
                if (!selectedValues.Any())
                {
                    continue;
                }

                // This does not stop the checks for the cell. With options ["a","b"], the value
                // "A,B" gets only this error, because the string comparison ignores case, while
                // "A,C" also gets an InvalidDropDownValue error for "C".
                if (fieldDefinition.FieldType == CustomFieldType.DropDown && selectedValues.Count > 1)
                {
                    yield return CreateError(cell,
                        "MultipleDropDownValuesNotAllowed",
                        $"Field '{cell.FieldKey}' is a DropDown field and can only contain a single value. Found {selectedValues.Count} values: '{cell.Value}'.");
                }

                // String pieces must match an option exactly apart from case. NumberStyles.Integer
                // allows leading and trailing whitespace, so for Int fields " 2" parses as 2 and
                // passes if 2 is allowed.
                var invalidValues = GetInvalidValues(selectedValues, fieldDefinition);
                if (invalidValues.Any())
                {
                    yield return CreateError(cell,
                        "InvalidDropDownValue",
                        $"Field '{cell.FieldKey}' contains invalid value(s): '{string.Join(", ", invalidValues)}'. Check that the value exists as an allowed option for this field.");
                }
            }
        }
    }

    private static List<string> GetSelectedValues(string cellValue)
    {
        if (string.IsNullOrWhiteSpace(cellValue))
        {
            return new List<string>();
        }

        return cellValue.Split(',').ToList();
    }

    private static List<string> GetInvalidValues(List<string> selectedValues, ImportFieldDefinition fieldDefinition)
    {
        switch (fieldDefinition.DataType)
        {
            case CustomFieldDataType.String:
                return GetInvalidStringValues(selectedValues, fieldDefinition.OptionValuesJson);
            case CustomFieldDataType.Int:
                return GetInvalidIntValues(selectedValues, fieldDefinition.OptionValuesJson);
            default:
                // Any other data type has no option check here, so every selected piece is
                // reported as invalid.
                return selectedValues;
        }
    }

    private static List<string> GetInvalidStringValues(IEnumerable<string> selectedValues, string? optionValuesJson)
    {
        var allowedValues = ParseAllowedStringValues(optionValuesJson);

        return selectedValues
            .Where(x => !allowedValues.Contains(x))
            .ToList();
    }

    private static List<string> GetInvalidIntValues(IEnumerable<string> selectedValues, string? optionValuesJson)
    {
        var allowedValues = ParseAllowedIntValues(optionValuesJson);

        return selectedValues
            .Where(x => !int.TryParse(x, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue) || !allowedValues.Contains(parsedValue))
            .ToList();
    }

    private static HashSet<string> ParseAllowedStringValues(string? optionValuesJson)
    {
        try
        {
            // If deserialization throws, the catch returns an empty set; a null result falls back
            // through ??. Either way every selected value for the field is then reported invalid.
            return JsonConvert.DeserializeObject<List<string>>(optionValuesJson)
                ?.ToHashSet(StringComparer.OrdinalIgnoreCase)
                ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }
    }

    private static HashSet<int> ParseAllowedIntValues(string? optionValuesJson)
    {
        try
        {
            return JsonConvert.DeserializeObject<List<int>>(optionValuesJson)
                ?.ToHashSet() ?? new HashSet<int>();
        }
        catch
        {
            return new HashSet<int>();
        }
    }

    private static bool IsDropDownField(ImportFieldDefinition fieldDefinition)
    {
        return fieldDefinition.FieldType == CustomFieldType.DropDown ||
               fieldDefinition.FieldType == CustomFieldType.MultiDropDown;
    }

    private static ProductImportValidationError CreateError(
        ExcelImportCell cell,
        string errorCode,
        string message)
    {
        return new ProductImportValidationError
        {
            ErrorCode = errorCode,
            Message = message,
            FieldKey = cell.FieldKey,
            Value = cell.Value,
            RowNumber = cell.RowNumber,
            ColumnNumber = cell.ColumnNumber,
            CellAddress = cell.CellAddress
        };
    }
}
