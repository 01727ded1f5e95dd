/*
 * Rows read below the header row; empty when no header row was found.
 */
namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

public class ExcelImportReadResult
{
    public List<ExcelImportRow> Rows { get; set; } = new();
}
