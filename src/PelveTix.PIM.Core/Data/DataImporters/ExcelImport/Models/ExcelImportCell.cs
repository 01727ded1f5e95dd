/*
 * One cell read from the sheet: its header field key, trimmed text, position and address.
 */
namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

public class ExcelImportCell
{
    public string FieldKey { get; set; }

    public string Value { get; set; }

    public int RowNumber { get; set; }

    public int ColumnNumber { get; set; }

    public string CellAddress { get; set; }
}
