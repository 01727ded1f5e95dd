/*
 * Describes one column the import recognises. It holds the key, custom field id, and field and
 * data types that drive normalisation and validation, plus flags that decide whether values are
 * imported.
 */
using PelveTix.Auth.Contract.Types;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;

public class ImportFieldDefinition
{
    public string FieldKey { get; set; } = null!;
    public string CustomFieldId { get; set; }

    public CustomFieldType FieldType { get; set; }

    public CustomFieldDataType DataType { get; set; }

    public bool IsIdentity { get; set; }

    public bool IsImportable { get; set; }
    public bool IsCustomField { get; set; }
    public bool IsReadOnly { get; set; }
    public string OptionValuesJson { get; set; }
}
