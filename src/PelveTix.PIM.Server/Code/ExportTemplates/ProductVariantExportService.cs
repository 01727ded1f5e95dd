/*
 * Feeds export templates with product variant data. It lists the fields a template may pick: three
 * fixed ones plus the tenant's custom fields for the product variant entity. It fills column data
 * for chosen or all variants, and serves a paged feed of variants changed after a given tick and
 * linked to one catalog. Every read filters on the tenant and on DeletedUtc being null. Fixed
 * fields are read through GetStaticPropertyValue and custom fields through ICustomFieldService and
 * ICustomFieldValueService. ExportServiceHelper flattens the template's stored JSON and turns
 * custom fields into field values, and GetFieldSpecs and GetItems read the same JSON so the specs
 * line up with each item's fields.
 */
using Newtonsoft.Json;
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

/// <summary>
/// Exports tenant product variants: lists exportable fields, fills template columns, and serves a
/// paged feed of changed variants of one catalog.
/// </summary>
public class ProductVariantExportService : IExportTemplateEntityService, IExportAPIDataService
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string CustomFieldEntityId { get; set; }

    /// <summary>
    /// Holds the three fixed properties. It drives the fixed columns and the type lookup in
    /// GetFieldSpecs, so a new fixed field needs an entry here and a case in
    /// GetStaticPropertyValue.
    /// </summary>
    private readonly List<ExportTemplateEntityProperty> _staticProperties;

    private readonly ExportTemplateEntityProperty _pv_friendlyIdProperty = new ExportTemplateEntityProperty(ProductVariantFieldKeyIds.ProductVariant.FriendlyId, "Product variant - Id", 40, ExportTemplateEntityPropertyType.String, false, true);
    private readonly ExportTemplateEntityProperty _pv_nameProperty = new ExportTemplateEntityProperty(ProductVariantFieldKeyIds.ProductVariant.Name, "Product variant - Name", 50, ExportTemplateEntityPropertyType.String, false, true);
    private readonly ExportTemplateEntityProperty _pv_descriptionProperty = new ExportTemplateEntityProperty(ProductVariantFieldKeyIds.ProductVariant.Description, "Product variant - Description", 60, ExportTemplateEntityPropertyType.String, false, true);

    private readonly ICustomFieldService _customFieldService;
    private readonly IPIMStorage _storage;
    private readonly ICustomFieldValueService _customFieldValueService;
    private readonly ExportServiceHelper _exportServiceHelper;

    public ProductVariantExportService(ICustomFieldService customFieldService, IPIMStorage storage, ICustomFieldValueService customFieldValueService, ExportServiceHelper exportServiceHelper)
    {
        Id = ProductVariantExportTemplateHelper.Id;
        Name = "Product variants";
        CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityProductVariantDefinition.CustomFieldEntityDefinitionId;
        // Assigned in the constructor because a field initializer cannot refer to other instance
        // fields.
        _staticProperties = new List<ExportTemplateEntityProperty> { _pv_friendlyIdProperty, _pv_nameProperty, _pv_descriptionProperty };
        _customFieldService = customFieldService;
        _storage = storage;
        _customFieldValueService = customFieldValueService;
        _exportServiceHelper = exportServiceHelper;
    }

    public List<ExportTemplateEntityProperty> GetAllProperties(string tenantId)
    {
        // ToList copies the list, so adding custom fields never grows _staticProperties.
        var result = _staticProperties.ToList();
        // Each custom field becomes a property keyed by its CustomFieldId and labelled with its
        // title after "Product variant - ".
        result.AddRange(_customFieldService.GetCustomFieldsByEntity(CustomFieldEntityId, tenantId)
            .Select(x => new ExportTemplateEntityProperty(x.CustomFieldId, $"Product variant - {x.Title}", 10000, ExportTemplateEntityPropertyType.Unknown, true, true)));
        // Sorting by Name mixes fixed and custom properties alphabetically rather than keeping the
        // fixed ones first.
        return result.OrderBy(x => x.Name).ToList();
    }

    public List<ExportTemplateDataItem> GetData(List<string> entityIds, List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId)
    {
        // As in the other export services, an empty selection is an error; GetAllEntitiesData
        // exports every variant.
        if (entityIds == null || !entityIds.Any())
        {
            throw new Exception("entityIds list is null or empty");
        }
        // The set drops duplicate ids. Ids that are unknown, deleted or from another tenant simply
        // yield no row, and rows come in query order, not in the order of entityIds.
        var entityIdSet = new HashSet<string>(entityIds);
        var productVariants = _storage.ProductVariants.Where(productVariant => entityIdSet.Contains(productVariant.ProductVariantId) && productVariant.TenantId == tenantId && productVariant.DeletedUtc == null).ToList();
        return GetExportTemplateDataItemByMatchingItems(productVariants, customFieldIds, tenantId);
    }

    public List<ExportTemplateDataItem> GetAllEntitiesData(List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId)
    {
        // Uses the same tenant and deletion filters as GetData, without the id list.
        var productVariants = _storage.ProductVariants.Where(productVariant => productVariant.TenantId == tenantId && productVariant.DeletedUtc == null).ToList();
        return GetExportTemplateDataItemByMatchingItems(productVariants, customFieldIds, tenantId);
    }

    public IEnumerable<FieldSpec> GetFieldSpecs(Base.Core.Data.Entities.ExportTemplate exportTemplate)
    {
        var items = JsonConvert.DeserializeObject<List<ExportTemplateJsonItem>>(exportTemplate.PropertiesReadableJson);
        var customFields = _customFieldService.GetCustomFieldsByEntity(CustomFieldEntityId, exportTemplate.TenantId);
        return _exportServiceHelper.Flatten(items).Select(exportTemplateJsonItem =>
        {
            // Stays "object" when an item matches neither a known custom field nor a fixed
            // property.
            var dataType = "object";
            var fieldKey = exportTemplateJsonItem.Id;
            if (exportTemplateJsonItem.IsCustomField)
            {
                var customFieldModel = _exportServiceHelper.GetCustomFieldDefinition(exportTemplateJsonItem, customFields);
                if (customFieldModel != null)
                {
                    dataType = customFieldModel.DataType.ToString().ToLower();
                    // Uses the key the helper gives for the custom field when there is one;
                    // otherwise the key stays the item's id.
                    fieldKey = _exportServiceHelper.GetCustomFieldFieldKey(customFieldModel) ?? fieldKey;
                }
            }
            else
            {
                var staticProperty = _staticProperties.FirstOrDefault(property => property.Id == exportTemplateJsonItem.Id);
                if (staticProperty != null)
                {
                    // For the three fixed fields this always gives "string", since each is
                    // declared with ExportTemplateEntityPropertyType.String.
                    dataType = staticProperty.Type.ToString().ToLower();
                }
            }
            return new FieldSpec
            {
                FieldKey = fieldKey,
                DataType = dataType
            };
        }).ToList();
    }

    public ExportItemModel GetItems(Base.Core.Data.Entities.ExportTemplate exportTemplate, string catalogId, long latestModifiedTick, int page, int take)
    {
        var exportItemModel = new ExportItemModel();
        // Exclusive lower bound, as in the other export services: passing back the last
        // HighestResultModifiedTick gives only later changes.
        var latestDateTime = new DateTime(latestModifiedTick);
        // Only live variants of the template's tenant that are linked to the given catalog count.
        // Ordering by ModifiedUtc makes the pages follow modification time.
        var allProductVariants = _storage.ProductVariants
            .Where(productVariant => productVariant.TenantId == exportTemplate.TenantId &&
                                     productVariant.ModifiedUtc > latestDateTime &&
                                     productVariant.DeletedUtc == null &&
                                     productVariant.CatalogProductVariants.Any(catalogProductVariant => catalogProductVariant.CatalogId == catalogId))
            .OrderBy(productVariant => productVariant.ModifiedUtc);
        // Counted before paging, so the total covers every matching variant, not just this page.
        exportItemModel.TotalNumberOfItems = allProductVariants.Count();
        // Pages start at 1, and a page below 1 acts as 1. Example: page 3 with take 50 skips 100
        // rows and returns rows 101 to 150.
        var productVariants = allProductVariants.Skip(Math.Max(page - 1, 0) * take).Take(take).ToList();
        if (productVariants.Count == 0)
        {
            // An empty page returns the total with no items and leaves HighestResultModifiedTick
            // unset.
            return exportItemModel;
        }
        var items = JsonConvert.DeserializeObject<List<ExportTemplateJsonItem>>(exportTemplate.PropertiesReadableJson);
        var exportFields = _exportServiceHelper.Flatten(items).ToList();
        var exportCustomFieldIds = exportFields.Where(exportField => exportField.IsCustomField).Select(exportField => exportField.Id).ToList();
        // Loads only the custom fields the template names. Their values are then fetched once for
        // all variants on the page rather than once per variant.
        var customFields = _customFieldService.GetCustomFieldsByEntity(CustomFieldEntityId, exportTemplate.TenantId).Where(authCustomFieldModel => exportCustomFieldIds.Contains(authCustomFieldModel.CustomFieldId)).ToList();
        var customFieldValues = _customFieldValueService.GetCustomFieldsWithValues(productVariants.Select(productVariant => productVariant.ProductVariantId), CustomFieldEntityId, exportTemplate.TenantId, customFields.Select(customField => customField.CustomFieldId));

        foreach (var productVariant in productVariants)
        {
            // Each item gives the variant's ModifiedUtc both as a date and as its Ticks in text,
            // and lists its fields in template order.
            exportItemModel.Items.Add(new Item
            {
                Id = productVariant.ProductVariantId,
                Modified = productVariant.ModifiedUtc,
                ModifiedTick = productVariant.ModifiedUtc.Ticks.ToString(),
                Fields = exportFields.Select(exportField =>
                {
                    if (exportField.IsCustomField)
                    {
                        // A stored value takes precedence; without one the field is built from
                        // its definition alone.
                        var customFieldWithValue = _exportServiceHelper.GetCustomFieldWithValueByCustomFieldId(exportField.Id, productVariant.ProductVariantId, customFieldValues);
                        if (customFieldWithValue != null)
                        {
                            return _exportServiceHelper.GenerateFieldValue(customFieldWithValue, exportField.Id);
                        }
                        var customFieldDefinition = _exportServiceHelper.GetCustomFieldDefinition(exportField, customFields);
                        if (customFieldDefinition != null)
                        {
                            return _exportServiceHelper.GenerateFieldValue(customFieldDefinition, exportField.Id);
                        }
                    }
                    // Reached for fixed fields and for custom fields that have neither a value nor
                    // a definition. Those custom fields get a null value under the item's id, and
                    // an unknown fixed id also yields null.
                    return new FieldValue
                    {
                        FieldKey = exportField.Id,
                        Value = exportField.IsCustomField ? null : GetStaticPropertyValue(exportField.Id, productVariant)
                    };
                }).ToList()
            });
        }
        // Rows are ordered by ModifiedUtc, so the last one holds the highest tick of the page.
        exportItemModel.HighestResultModifiedTick = productVariants.Last().ModifiedUtc.Ticks.ToString();
        return exportItemModel;
    }

    /// <summary>
    /// One column per property, each with one value per variant in the same order.
    /// </summary>
    private List<ExportTemplateDataItem> GetExportTemplateDataItemByMatchingItems(List<ProductVariant> productVariants, List<string> customFieldIds, string tenantId)
    {
        // Fixed columns use the property id as FieldKey, and a null value becomes an empty string.
        // Example: two variants and one custom field give four columns of two values each.
        var list = _staticProperties.Select(property => new ExportTemplateDataItem
        {
            PropertyId = property.Id,
            FieldKey = property.Id,
            Values = productVariants.Select(productVariant => (string)GetStaticPropertyValue(property.Id, productVariant) ?? "").ToList()
        }).ToList();

        // With customFieldIds null, only the three fixed columns are returned.
        if (customFieldIds != null)
        {
            // Loads the string values of every product variant custom field in the tenant once,
            // then picks one per variant and field. A missing value becomes an empty string, and
            // custom columns leave FieldKey unset.
            var customFieldValues = _customFieldValueService.GetCustomFieldsWithStringValues(CustomFieldEntityId, tenantId);
            list.AddRange(customFieldIds.Select(customFieldId => new ExportTemplateDataItem
            {
                PropertyId = customFieldId,
                Values = productVariants.Select(productVariant => customFieldValues.FirstOrDefault(x => x.CustomFieldId == customFieldId && x.EntityId == productVariant.ProductVariantId)?.Value ?? "").ToList()
            }));
        }
        return list;
    }

    private object? GetStaticPropertyValue(string staticFieldId, ProductVariant productVariant)
    {
        // Maps a fixed field key to the matching member of the variant. Any other key, custom
        // field ids included, gives null.
        return staticFieldId switch
        {
            ProductVariantFieldKeyIds.ProductVariant.FriendlyId => productVariant.FriendlyId,
            ProductVariantFieldKeyIds.ProductVariant.Name => productVariant.Name,
            ProductVariantFieldKeyIds.ProductVariant.Description => productVariant.Description,
            _ => null
        };
    }
}
