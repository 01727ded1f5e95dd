/*
 * Exposes a tenant's categories to export templates in two forms: column-wise data for a chosen or
 * full set of categories, and paged, change-ordered items for one catalog. Selectable properties
 * are the three fixed category fields plus the tenant's category custom fields. GetData and
 * GetAllEntitiesData load non-deleted categories of the tenant and both hand them to
 * GetExportTemplateDataItemByMatchingItems. GetFieldSpecs and GetItems both parse the template's
 * PropertiesReadableJson and flatten it through ExportServiceHelper, so their field keys and types
 * come from the same flattened list.
 */
using Newtonsoft.Json;
using PelveTix.Auth.Contract.Models;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.API;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Models.CustomField;
using PelveTix.Shared.Core.Models.ExportTemplate;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Services.ExportTemplate;

namespace PelveTix.PIM.Server.Code.ExportTemplates;

public class CategoryExportService : IExportTemplateEntityService, IExportAPIDataService
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string CustomFieldEntityId { get; set; }

    /// <summary>
    /// Built once in the constructor from the three fixed properties below; read by
    /// GetStaticProperties, GetAllProperties and the type lookup in GetFieldSpecs.
    /// </summary>
    private readonly List<ExportTemplateEntityProperty> _staticProperties;

    /// <summary>
    /// The Ids of these three properties are matched in GetStaticPropertyValue and used as
    /// PropertyId values in GetExportTemplateDataItemByMatchingItems, so renaming one changes both
    /// paths; their sort orders 70, 80, 90 set their order in GetStaticProperties.
    /// </summary>
    private readonly ExportTemplateEntityProperty _ca_friendlyIdProperty = new ExportTemplateEntityProperty("category_internal_id", "Category - Id", 70, ExportTemplateEntityPropertyType.String, false, true);
    private readonly ExportTemplateEntityProperty _ca_nameProperty = new ExportTemplateEntityProperty("category_internal_name", "Category - Name", 80, ExportTemplateEntityPropertyType.String, false, true);
    private readonly ExportTemplateEntityProperty _ca_descriptionProperty = new ExportTemplateEntityProperty("category_internal_description", "Category - Description", 90, ExportTemplateEntityPropertyType.String, false, true);

    private readonly ICustomFieldService _customFieldService;
    private readonly IPIMStorage _storage;
    private readonly ICustomFieldValueService _customFieldValueService;
    private readonly ExportServiceHelper _exportServiceHelper;

    public CategoryExportService(ICustomFieldService customFieldService, IPIMStorage storage, ICustomFieldValueService customFieldValueService, ExportServiceHelper exportServiceHelper)
    {
        Id = CategoryExportTemplateHelper.Id;
        Name = "Categories";
        CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId;

        // Field initializers run before the constructor body, so the three property fields are
        // already set when this list is built.
        _staticProperties = new List<ExportTemplateEntityProperty>()
        {
            _ca_friendlyIdProperty,
            _ca_nameProperty,
            _ca_descriptionProperty,
        };

        _customFieldService = customFieldService;
        _storage = storage;
        _customFieldValueService = customFieldValueService;
        _exportServiceHelper = exportServiceHelper;
    }
    public List<ExportTemplateEntityProperty> GetStaticProperties()
    {
        return _staticProperties.OrderBy(x => x.SortOrder).ToList();
    }
    public List<ExportTemplateEntityProperty> GetCustomFields(string tenantId)
    {
        var customFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId, tenantId);
        // Every custom field gets sort order 10000 and type Unknown, which places it after the
        // fixed fields (70 to 90) wherever properties are ordered by SortOrder.
        return customFields.Select(x => new ExportTemplateEntityProperty(x.CustomFieldId, $"Category - {x.Title}", 10000, ExportTemplateEntityPropertyType.Unknown, true, true)).ToList();
    }
    public List<ExportTemplateEntityProperty> GetAllProperties(string tenantId)
    {
        var result = _staticProperties.OrderBy(x => x.SortOrder).ToList();
        result.AddRange(GetCustomFields(tenantId));
        // The returned order is by display name, not SortOrder, so custom fields mix in by title;
        // for example "Category - Description" comes before "Category - Id" and "Category - Name".
        return result.OrderBy(x => x.Name).ToList();
    }
    public List<ExportTemplateDataItem> GetData(List<string> entityIds, List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId)
    {
        // A null or empty list throws instead of returning nothing; exporting every category goes
        // through GetAllEntitiesData.
        if (entityIds == null || !entityIds.Any())
        {
            throw new Exception("entityIds list is null or empty");
        }
        // The set removes duplicate ids, so each category appears at most once; ids that are
        // unknown, deleted or in another tenant are dropped, and the result follows the storage
        // query rather than the order of entityIds.
        var entityIdSet = new HashSet<string>(entityIds);
        var categories = _storage.Categories.Where(category => entityIdSet.Contains(category.CategoryId) && category.TenantId == tenantId && category.DeletedUtc == null).ToList();
        return GetExportTemplateDataItemByMatchingItems(categories, customFieldIds, customParameters, tenantId);
    }
    public List<ExportTemplateDataItem> GetAllEntitiesData(List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId)
    {
        var categories = _storage.Categories.Where(category => category.TenantId == tenantId && category.DeletedUtc == null).ToList();
        return GetExportTemplateDataItemByMatchingItems(categories, customFieldIds, customParameters, tenantId);
    }
    public IEnumerable<FieldSpec> GetFieldSpecs(Base.Core.Data.Entities.ExportTemplate exportTemplate)
    {
        var items = JsonConvert.DeserializeObject<List<ExportTemplateJsonItem>>(exportTemplate.PropertiesReadableJson);
        var categoryCustomFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId, exportTemplate.TenantId);
        var fieldSpecs = _exportServiceHelper.Flatten(items).Select(exportTemplateJsonItem =>
        {
            // Defaults used when a custom field has no matching definition or a non-custom id is
            // not one of the fixed properties: type "object" and the template item's own Id as
            // key.
            var dataType = "object";
            var fieldKey = exportTemplateJsonItem.Id;
            if (exportTemplateJsonItem.IsCustomField)
            {
                var customFieldModel = _exportServiceHelper.GetCustomFieldDefinition(exportTemplateJsonItem, categoryCustomFields);
                if (customFieldModel != null)
                {
                    dataType = customFieldModel.DataType.ToString().ToLower();
                    // The helper may return null, in which case the template item Id stays as the
                    // key.
                    fieldKey = _exportServiceHelper.GetCustomFieldFieldKey(customFieldModel) ?? fieldKey;
                }
            }
            else
            {
                var staticProperty = _staticProperties.FirstOrDefault(property => property.Id == exportTemplateJsonItem.Id);
                if (staticProperty != null)
                {
                    dataType = staticProperty.Type.ToString().ToLower();
                }
            }
            return new FieldSpec
            {
                FieldKey = fieldKey,
                DataType = dataType
            };
        });
        // Select is deferred, so the definition and property lookups run each time the caller
        // enumerates the result.
        return fieldSpecs;
    }
    public ExportItemModel GetItems(Base.Core.Data.Entities.ExportTemplate exportTemplate, string catalogId, long latestModifiedTick, int page, int take)
    {
        var exportItemModel = new ExportItemModel();
        // The tick value is a DateTime.Ticks count, the same unit written to ModifiedTick and
        // HighestResultModifiedTick, and the comparison below is strictly greater, so a category
        // modified exactly at that tick is not returned again; categories must also be linked to a
        // product with a non-deleted variant in the given catalog.
        var latestDateTime = new DateTime(latestModifiedTick);
        var allCategories = _storage.Categories
            .Where(category => category.TenantId == exportTemplate.TenantId &&
                               category.ModifiedUtc > latestDateTime &&
                               category.DeletedUtc == null &&
                               category.Products.Any(product => product.ProductVariants.Any(productVariant => productVariant.DeletedUtc == null &&
                                                                                                              productVariant.CatalogProductVariants.Any(catalogProductVariant => catalogProductVariant.CatalogId == catalogId))))
            .OrderBy(category => category.ModifiedUtc);
        // Counted over the whole filtered set, before paging.
        exportItemModel.TotalNumberOfItems = allCategories.Count();
        // Pages are 1-based and page 0 or below reads as the first page: page 3 with take 50 skips
        // 100 rows, page 0 gives Max(-1, 0) = 0 and skips none.
        var categories = allCategories.Skip(Math.Max(page-1, 0) * take).Take(take).ToList();
        if (categories.Count == 0)
        {
            // With an empty page the model keeps no items and HighestResultModifiedTick is left
            // unset.
            return exportItemModel;
        }
        var items = JsonConvert.DeserializeObject<List<ExportTemplateJsonItem>>(exportTemplate.PropertiesReadableJson);
        var exportFields = _exportServiceHelper.Flatten(items);
        var exportCustomFieldIds = exportFields.Where(exportField => exportField.IsCustomField).Select(exportField => exportField.Id);
        // Only definitions of custom fields the template selects are kept; this query and
        // exportCustomFieldIds are deferred and are enumerated again at each later use.
        var categoryCustomFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId, exportTemplate.TenantId).Where(authCustomFieldModel => exportCustomFieldIds.Contains(authCustomFieldModel.CustomFieldId));
        var categoryCustomFieldValues = new List<CustomFieldWithValueModel>();
        // Categories with an empty id are left out, and the value lookup is skipped entirely when
        // none remain.
        var categoryIds = categories.Where(category => !string.IsNullOrEmpty(category.CategoryId)).Select(category => category.CategoryId);
        if (categoryIds.Any())
        {
            categoryCustomFieldValues = _customFieldValueService.GetCustomFieldsWithValues(categoryIds, PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId, exportTemplate.TenantId, categoryCustomFields.Select(customField => customField.CustomFieldId));
        }

        // Because the page is ordered by ModifiedUtc ascending, this ends as the tick of the last
        // category, a value that can be passed back as latestModifiedTick to continue after this
        // page.
        long highestResultModifiedTick = 0;
        foreach (var category in categories)
        {
            var item = new Item
            {
                Id = category.CategoryId,
                Modified = category.ModifiedUtc,
                ModifiedTick = category.ModifiedUtc.Ticks.ToString(),
                Fields = exportFields.Select(exportField =>
                {
                    // The template item Id is the key for both custom and fixed fields.
                    var key = exportField.Id;
                    object? value = null;
                    if (exportField.IsCustomField)
                    {
                        // A stored value for this category takes precedence; otherwise the field
                        // is built from its definition alone, and if neither exists a FieldValue
                        // with a null value is returned below.
                        var customFieldWithValue = _exportServiceHelper.GetCustomFieldWithValueByCustomFieldId(exportField.Id, category.CategoryId, categoryCustomFieldValues);
                        if (customFieldWithValue != null)
                        {
                            return _exportServiceHelper.GenerateFieldValue(customFieldWithValue, key);
                        }
                        var customFieldDefinition = _exportServiceHelper.GetCustomFieldDefinition(exportField, categoryCustomFields);
                        if (customFieldDefinition != null)
                        {
                            return _exportServiceHelper.GenerateFieldValue(customFieldDefinition, key);
                        }
                    }
                    // Static fields
                    else
                    {
                        value = GetStaticPropertyValue(exportField.Id, category);
                    }
                    return new FieldValue
                    {
                        FieldKey = key,
                        Value = value
                    };
                }).ToList()
            };
            highestResultModifiedTick = Math.Max(category.ModifiedUtc.Ticks, highestResultModifiedTick);
            exportItemModel.Items.Add(item);
        }
        exportItemModel.HighestResultModifiedTick = highestResultModifiedTick.ToString();
        return exportItemModel;
    }

    /// <summary>
    /// Builds one column per property, where index i of each Values list belongs to categories[i];
    /// missing values become empty strings so all columns keep the same length.
    /// </summary>
    private List<ExportTemplateDataItem> GetExportTemplateDataItemByMatchingItems(List<Category> categories, List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId)
    {
        var friendlyId = new ExportTemplateDataItem { PropertyId = _ca_friendlyIdProperty.Id };
        var name = new ExportTemplateDataItem { PropertyId = _ca_nameProperty.Id };
        var description = new ExportTemplateDataItem { PropertyId = _ca_descriptionProperty.Id };
        foreach (var category in categories)
        {
            // The null-conditional guards turn a null category or field into "".
            friendlyId.Values.Add(category?.FriendlyId ?? "");
            name.Values.Add(category?.Name ?? "");
            description.Values.Add(category?.Description ?? "");
        }
        var list = new List<ExportTemplateDataItem> { friendlyId, name, description };

        // With null customFieldIds only the three fixed columns are returned.
        if (customFieldIds != null)
        {
            // All string values for the tenant's category custom fields are fetched once and then
            // searched per field and category, so the work grows with fields times categories
            // times values.
            var result = _customFieldValueService.GetCustomFieldsWithStringValues(PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId, tenantId);
            foreach (var customFieldId in customFieldIds)
            {
                var item = new ExportTemplateDataItem { PropertyId = customFieldId };

                foreach (var category in categories)
                {
                    var customField = result.FirstOrDefault(x => x.CustomFieldId == customFieldId && x.EntityId == category.CategoryId);
                    item.Values.Add(customField != null ? customField.Value : "");
                }

                list.Add(item);
            }
        }

        return list;
    }

    /// <summary>
    /// Maps a fixed property Id to the matching category value; any other Id, or a null category,
    /// yields null.
    /// </summary>
    private object? GetStaticPropertyValue(string staticFieldId, Category category)
    {
        return staticFieldId switch
        {
            var val when val == _ca_friendlyIdProperty.Id => category?.FriendlyId,
            var val when val == _ca_descriptionProperty.Id => category?.Description,
            var val when val == _ca_nameProperty.Id => category?.Name,
            _ => null
        };
    }
}
