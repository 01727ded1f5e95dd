/*
 * State shared by every validation rule: the read rows, the schema, and which of the sheet's
 * product ids already exist.
 */
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;

public class ProductImportValidationContext
{
    public ExcelImportReadResult ReadResult { get; set; }
    public HashSet<string> ExistingProductIds { get; set; } = new();
    public ProductFieldSchema SchemaDefinition { get; set; }

}
