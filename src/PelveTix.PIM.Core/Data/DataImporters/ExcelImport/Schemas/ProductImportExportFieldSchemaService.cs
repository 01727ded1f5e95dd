/*
 * Builds the field schema for one tenant's product import. Three fixed fields come first: the
 * identity product_internal_id, which is read-only and not importable, and the importable name and
 * description text fields. After them comes one definition per custom field attached to the
 * product entity for the tenant, importable exactly when that custom field is not read-only.
 * Because lookups return the first key match, a custom field that shares a fixed field's key is
 * shadowed by the fixed one.
 */
using PelveTix.Auth.Contract.Types;
using PelveTix.PIM.Core.Definitions;
using PelveTix.Shared.Core.Services;

namespace PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas
{
    public class ProductImportExportFieldSchemaService :
        IProductImportExportFieldSchemaService
    {
        private readonly ICustomFieldService _customFieldService;

        public ProductImportExportFieldSchemaService(
            ICustomFieldService customFieldService)
        {
            _customFieldService = customFieldService;
        }

        public ProductFieldSchema GetSchema(string tenantId)
        {
            var schema = new ProductFieldSchema();

            // This key is also the header text the reader searches column A for.
            schema.Fields.Add(new ImportFieldDefinition
            {
                FieldKey = "product_internal_id",
                DataType = CustomFieldDataType.STRING_WITH_SPECIAL_CHARS,
                IsIdentity = true,
                IsImportable = false,
                IsReadOnly = true,
                IsCustomField = false
            });

            schema.Fields.Add(new ImportFieldDefinition
            {
                FieldKey = "product_internal_name",
                DataType = CustomFieldDataType.STRING_WITH_SPECIAL_CHARS,
                IsImportable = true,
                IsReadOnly = false,
                IsCustomField = false
            });

            schema.Fields.Add(new ImportFieldDefinition
            {
                FieldKey = "product_internal_description",
                DataType = CustomFieldDataType.STRING_WITH_SPECIAL_CHARS,
                IsImportable = true,
                IsReadOnly = false,
                IsCustomField = false
            });

            // Only the ids are taken here; each full custom field is then fetched with its own
            // call.
            var customFieldIds =
                _customFieldService.GetCustomFieldsByEntity(
                        PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId,
                        tenantId)
                    .Select(x => x.CustomFieldId)
                    .ToList();

            foreach (var customFieldId in customFieldIds)
            {
                var customField =
                    _customFieldService.Get(
                        customFieldId);

                // Custom fields copy their field type, data type and option list, while the fixed
                // fields above keep the default FieldType value.
                schema.Fields.Add(new ImportFieldDefinition
                {
                    FieldKey = customField.FieldKey,
                    CustomFieldId = customField.CustomFieldId,
                    FieldType = customField.FieldType,
                    DataType = customField.DataType,
                    OptionValuesJson = customField.OptionValuesJson,
                    IsImportable = !customField.ReadOnly,
                    IsReadOnly = customField.ReadOnly,
                    IsCustomField = true
                });
            }

            return schema;
        }
    }
}
