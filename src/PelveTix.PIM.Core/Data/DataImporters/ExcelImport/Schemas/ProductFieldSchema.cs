/*
 * Ordered field definitions for one import; lookup by key ignores case and returns the first
 * match, or null.
 */
namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;

public class ProductFieldSchema
{
    public List<ImportFieldDefinition> Fields { get; set; } = new();

    public ImportFieldDefinition GetByFieldKey(string fieldKey)
    {
        return Fields.FirstOrDefault(x =>
            string.Equals(x.FieldKey, fieldKey, StringComparison.OrdinalIgnoreCase));
    }
}
