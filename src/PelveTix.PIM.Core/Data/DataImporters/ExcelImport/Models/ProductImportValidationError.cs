/*
 * One validation failure: an error code, a readable message, and the field, value and sheet
 * position of the cell.
 */
namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

public class ProductImportValidationError
{
    public string ErrorCode { get; set; }

    public string Message { get; set; }

    public string FieldKey { get; set; }

    public string Value { get; set; }

    public int RowNumber { get; set; }

    public int ColumnNumber { get; set; }

    public string CellAddress { get; set; }
}
