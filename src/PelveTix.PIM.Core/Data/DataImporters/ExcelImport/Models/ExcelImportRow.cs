/*
 * One sheet row, with one cell per header column in column order.
 */
namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

public class ExcelImportRow
{
    public int RowNumber { get; set; }

    public List<ExcelImportCell> Cells { get; set; } = new();
}
