/*
 * An importable cell value paired with the schema definition it matched, kept alongside its sheet
 * row, column and address.
 */
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

public class ProductImportFieldValue
{
    public string FieldKey { get; set; }

    public string Value { get; set; }

    public int RowNumber { get; set; }

    public int ColumnNumber { get; set; }

    public string CellAddress { get; set; }

    public ImportFieldDefinition Definition { get; set; }
}
