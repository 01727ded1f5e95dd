/*
 * Reads product rows from the first worksheet of an .xlsx stream. It scans column A for a cell
 * reading product_internal_id, ignoring case, to find the header row. The header cells to the
 * right of that cell become field keys. Each following row is then read cell by cell until a row
 * is blank in every header column. Cell text is the trimmed formatted string, and multi-dropdown
 * values written as JSON arrays are flattened to comma-separated text using the schema. When no
 * header row is found, the result has no rows.
 */
using ClosedXML.Excel;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport;

public class ExcelProductImportReader
{
    /// <summary>
    /// Binds a sheet column number to its trimmed header text, which becomes the field key of every
    /// cell read from that column.
    /// </summary>
    private class ExcelHeader
    {
        public int ColumnNumber { get; set; }
        public string FieldKey { get; set; }
    }
    public ExcelImportReadResult Read(Stream stream, ProductFieldSchema schemaDefinition)
    {
        using var workbook = OpenWorkbook(stream);
        // Only the first worksheet is read; any other sheets are ignored.
        var worksheet = workbook.Worksheets.First();

        var headerRowNumber = FindHeaderRow(
            worksheet,
            "product_internal_id");

        if (!headerRowNumber.HasValue)
        {
            return new ExcelImportReadResult();
        }

        var headers = ReadHeaders(worksheet, headerRowNumber.Value);

        var result = new ExcelImportReadResult();

        var currentRowNumber = headerRowNumber.Value + 1;

        // Reading stops at the first row whose header columns are all blank, so data after a gap
        // is dropped: with headers in row 3, data in rows 4 to 6 and more data in row 9, only rows
        // 4 to 6 are returned.
        while (true)
        {
            var row = new ExcelImportRow
            {
                RowNumber = currentRowNumber
            };

            var hasAnyValue = false;

            foreach (var header in headers)
            {
                // This cell is used only for its A1-style address, such as B4.
                var cell = worksheet.Cell(currentRowNumber, header.ColumnNumber);
                var rawValue = GetCellValue(worksheet, currentRowNumber, header.ColumnNumber);
                // Blankness is judged on the trimmed text before normalisation.
                hasAnyValue = hasAnyValue || !string.IsNullOrEmpty(rawValue);
                // This is null for header text that matches no schema field; normalisation then
                // keeps the value unchanged, and the cell is still recorded.
                var field = schemaDefinition.GetByFieldKey(header.FieldKey);
                rawValue = NormalizeCellValue(rawValue, field);
                row.Cells.Add(new ExcelImportCell
                {
                    FieldKey = header.FieldKey,
                    Value = rawValue,
                    RowNumber = currentRowNumber,
                    ColumnNumber = header.ColumnNumber,
                    CellAddress = cell.Address.ToString()
                });
            }

            if (!hasAnyValue)
            {
                break;
            }

            result.Rows.Add(row);

            currentRowNumber++;
        }

        return result;
    }

    /// <summary>
    /// A file that cannot be opened as a workbook throws InvalidDataException, whatever the
    /// packaging or ClosedXML threw for it.
    /// </summary>
    private static XLWorkbook OpenWorkbook(Stream stream)
    {
        try
        {
            return new XLWorkbook(stream);
        }
        catch (Exception exception)
        {
            throw new InvalidDataException("The file could not be read as an .xlsx workbook.", exception);
        }
    }

    private static int? FindHeaderRow(IXLWorksheet worksheet, string headerName)
    {
        // An empty sheet has no used row, which gives 0, so the loop is skipped and null is
        // returned.
        var lastRow = worksheet.LastRowUsed()?.RowNumber() ?? 0;

        for (var rowNumber = 1; rowNumber <= lastRow; rowNumber++)
        {
            var value = GetCellValue(worksheet, rowNumber, 1);

            if (string.Equals(
                    value,
                    headerName,
                    StringComparison.OrdinalIgnoreCase))
            {
                return rowNumber;
            }
        }

        return null;
    }

    private static List<ExcelHeader> ReadHeaders(
        IXLWorksheet worksheet,
        int headerRowNumber)
    {
        var headers = new List<ExcelHeader>();
        // Columns are read left to right from A with no gaps, and the list ends at the first
        // column that fails the check below.
        var columnNumber = 1;
        while (true)
        {
            var rawValue = GetCellValue(worksheet, headerRowNumber, columnNumber);
            // A blank header cell still counts as a column while the row above has text, giving a
            // header with an empty field key. A header in row 1 has no row above: reading row 0 made
            // ClosedXML throw.
            var rawValueAbove = headerRowNumber > 1 ? GetCellValue(worksheet, headerRowNumber - 1, columnNumber) : string.Empty;
            if (string.IsNullOrWhiteSpace(rawValue) && string.IsNullOrEmpty(rawValueAbove))
            {
                break;
            }

            headers.Add(new ExcelHeader
            {
                ColumnNumber = columnNumber,
                FieldKey = rawValue
            });
            columnNumber++;
        }



        return headers;
    }

    private static string GetCellValue(
        IXLWorksheet worksheet,
        int row,
        int column)
    {
        // The formatted string is the text the cell displays, so numbers and dates arrive in the
        // cell's number format rather than as raw values.
        var value = worksheet.Cell(row, column).GetFormattedString();

        return value?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Only a non-blank value of a known MultiDropDown field is rewritten; every other value passes
    /// through unchanged.
    /// </summary>
    private static string NormalizeCellValue(string value, ImportFieldDefinition fieldDefinition)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        if (fieldDefinition == null)
        {
            return value;
        }
        if (fieldDefinition.FieldType != Auth.Contract.Types.CustomFieldType.MultiDropDown)
        {
            return value;
        }


        return NormalizeMultiDropDownValue(value);
    }

    private static string NormalizeMultiDropDownValue(string value)
    {
        var raw = value.Trim();

        if (!TryDeserializeJsonArray(raw, out var values))
        {
            return raw;
        }

        // For example, ["Red","Blue"] becomes Red,Blue, and a null element becomes an empty entry,
        // so ["a",null] becomes a followed by a trailing comma.
        return string.Join(
            ",",
            values.Select(x => x?.ToString() ?? string.Empty));
    }

    private static bool TryDeserializeJsonArray(string value, out List<object?>? result)
    {
        result = null;

        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        value = value.Trim();

        // The bracket check keeps ordinary text such as Red,Blue away from the JSON parser, and
        // that text is returned trimmed.
        if (!value.StartsWith("[") ||
            !value.EndsWith("]"))
        {
            return false;
        }

        try
        {
            result = JsonConvert.DeserializeObject<List<object?>>(value);
            return result != null;
        }
        catch
        {
            // Malformed array text is reported as not an array, so the caller keeps the original
            // text.
            return false;
        }
    }
}
