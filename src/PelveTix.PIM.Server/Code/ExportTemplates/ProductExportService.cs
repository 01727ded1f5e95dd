/*
 * Serves products and their categories to export templates in two forms: per-property value
 * columns for template exports, and paged, change-ordered items for an API feed. The six product
 * and category static properties sit in a fixed list built in the constructor, while product and
 * category custom fields are fetched per tenant from the custom-field service. GetData and
 * GetAllEntitiesData load non-deleted tenant products and pass them to one shared builder that
 * produces a column per property. GetFieldSpecs and GetItems read the template's stored JSON,
 * flatten it, and resolve each entry to a product custom field first, then a category custom
 * field, and otherwise to a static property.
 */
using PelveTix.PIM.Server.Code.Helpers;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using PelveTix.Auth.Contract.Models;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.API;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Models.ExportTemplate;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Services.ExportTemplate;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Data;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Code.ExportTemplates
{
    public class ProductExportService : IExportTemplateEntityService, IExportAPIDataService
    {
        private readonly List<ExportTemplateEntityProperty> _staticProperties;
        private readonly ICustomFieldService _customFieldService;
        private readonly IPIMStorage _storage;
        private readonly ICustomFieldValueService _customFieldValueService;
        private readonly ExportServiceHelper _exportServiceHelper;

        public string Id { get; set; }
        public string Name { get; set; }
        public string CustomFieldEntityId { get; set; }

        /// <summary>
        /// Sort orders 40 to 90 put the three product columns before the three category columns
        /// when sorted by SortOrder; custom fields later get 10000, so they sort after every static
        /// property. The category properties pass one more false argument than the product ones,
        /// and the category custom fields pass the same extra argument.
        /// </summary>
        private readonly ExportTemplateEntityProperty _pr_friendlyIdProperty = new ExportTemplateEntityProperty("product_internal_id", "Product - Id", 40, ExportTemplateEntityPropertyType.String, false);
        private readonly ExportTemplateEntityProperty _pr_nameProperty = new ExportTemplateEntityProperty("product_internal_name", "Product - Name", 50, ExportTemplateEntityPropertyType.String, false);
        private readonly ExportTemplateEntityProperty _pr_descriptionProperty = new ExportTemplateEntityProperty("product_internal_description", "Product - Description", 60, ExportTemplateEntityPropertyType.String, false);

        private readonly ExportTemplateEntityProperty _ca_idProperty = new ExportTemplateEntityProperty("category_internal_id", "Category - Id", 70, ExportTemplateEntityPropertyType.String, false, false);
        private readonly ExportTemplateEntityProperty _ca_nameProperty = new ExportTemplateEntityProperty("category_internal_name", "Category - Name", 80, ExportTemplateEntityPropertyType.String, false, false);
        private readonly ExportTemplateEntityProperty _ca_descriptionProperty = new ExportTemplateEntityProperty("category_internal_description", "Category - Description", 90, ExportTemplateEntityPropertyType.String, false, false);


        public ProductExportService(
            ICustomFieldService customFieldService
            , IPIMStorage storage
            , ICustomFieldValueService customFieldValueService
            , ExportServiceHelper exportServiceHelper)
        {
            // Id is taken from ProductExportTemplateHelper.
            Id = ProductExportTemplateHelper.Id;
            Name = "Products";
            // The product custom-field entity id is also used later as the entity id when looking
            // up product custom-field values, in GetItems and in the column builder.
            CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId;
            // Field initializers run before the constructor body, so all six property fields are
            // already set when the list is built here.
            _staticProperties = [_pr_friendlyIdProperty, _pr_nameProperty, _pr_descriptionProperty 
                , _ca_idProperty, _ca_nameProperty, _ca_descriptionProperty
            ];
            _customFieldService = customFieldService;
            _storage = storage;
            _customFieldValueService = customFieldValueService;
            _exportServiceHelper = exportServiceHelper;
        }

        /// <summary>
        /// The final OrderBy on Name sets the result order, so the list ends up alphabetical by
        /// display name, for example "Category - Description" before "Product - Id". OrderBy is
        /// stable, so entries with equal names keep the earlier order: static properties by
        /// SortOrder, then product custom fields, then category custom fields.
        /// </summary>
        public List<ExportTemplateEntityProperty> GetAllProperties(string tenantId)
        {
            var properties = _staticProperties
                .OrderBy(x => x.SortOrder)
                .ToList();
            properties.AddRange(GetCustomFields(tenantId));

            return properties.OrderBy(x => x.Name).ToList();
        }

        public List<ExportTemplateEntityProperty> GetCustomFields(string tenantId)
        {
            // Get product custom fields
            var productCustomFields = _customFieldService.GetCustomFieldsByEntity(
                PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId, tenantId);
            // Product custom fields become properties of type Unknown with sort order 10000,
            // flagged true, and titled "Product - " plus the field title; the field's
            // CustomFieldId becomes the property id.
            List<ExportTemplateEntityProperty> productCustomFieldsAsExportEntityProperties = productCustomFields.Select(x => new ExportTemplateEntityProperty(x.CustomFieldId
                , $"Product - {x.Title}", 10000, ExportTemplateEntityPropertyType.Unknown, true)).ToList();

            // Get category custom fields
            var categoryCustomFields = _customFieldService.GetCustomFieldsByEntity(
                PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId, tenantId);
            // Category custom fields are built the same way, with the "Category - " prefix and the
            // extra false argument that the static category properties also pass.
            List<ExportTemplateEntityProperty> categoryCustomFieldsAsExportEntityProperties = categoryCustomFields.Select(x => new ExportTemplateEntityProperty(x.CustomFieldId
                , $"Category - {x.Title}", 10000, ExportTemplateEntityPropertyType.Unknown, true, false)).ToList();

            // Product custom fields come first and category custom fields after them, each group
            // in the order the custom-field service returned it.
            var productAndCategoryCustomFieldsAsExportEntityProperties = new List<ExportTemplateEntityProperty>();
            productAndCategoryCustomFieldsAsExportEntityProperties.AddRange(productCustomFieldsAsExportEntityProperties);
            productAndCategoryCustomFieldsAsExportEntityProperties.AddRange(categoryCustomFieldsAsExportEntityProperties);

            return productAndCategoryCustomFieldsAsExportEntityProperties;
        }

        public List<ExportTemplateDataItem> GetData(List<string> entityIds, List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId)
        {
            // A null or empty id list is rejected here, so an empty request never falls through to
            // an unfiltered query.
            if (entityIds == null || !entityIds.Any())
            {
                throw new Exception("entityIds list is null or empty");
            }

            // The set removes duplicate ids. Ids that match no product in this tenant, or that
            // match only deleted products, are simply absent from the result. Including Category
            // loads each product's category so the builder can fill the category columns.
            var entityIdSet = new HashSet<string>(entityIds);
            var products = _storage.Products.Include(product => product.Category).Where(product =>
                entityIdSet.Contains(product.ProductId) &&
                product.TenantId == tenantId &&
                product.DeletedUtc == null).ToList();

            return GetExportTemplateDataItemByMatchingItems(products, customFieldIds, tenantId);
        }

        public List<ExportTemplateDataItem> GetAllEntitiesData(List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId)
        {
            // Same query as GetData but with no id filter, so every non-deleted product of the
            // tenant is exported.
            var products = _storage.Products.Include(product => product.Category).Where(product =>
                product.TenantId == tenantId &&
                product.DeletedUtc == null).ToList();

            return GetExportTemplateDataItemByMatchingItems(products, customFieldIds, tenantId);
        }

        public List<ExportTemplateEntityProperty> GetStaticProperties()
        {
            return _staticProperties
                .OrderBy(x => x.SortOrder)
                .ToList();
        }

        /// <summary>
        /// Produces one field spec per flattened template entry. The JSON is parsed and both
        /// custom-field lists are fetched when this method is called, but the Select is deferred
        /// and runs each time the caller enumerates the result.
        /// </summary>
        public IEnumerable<FieldSpec> GetFieldSpecs(Base.Core.Data.Entities.ExportTemplate exportTemplate)
        {
            var exportTemplateJsonItems = JsonConvert.DeserializeObject<List<ExportTemplateJsonItem>>(exportTemplate.PropertiesReadableJson);

            var productCustomFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId
                , exportTemplate.TenantId);
            var categoryCustomFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId
                , exportTemplate.TenantId);

            var fieldSpecs = _exportServiceHelper.Flatten(exportTemplateJsonItems)
                .Select(exportTemplateJsonItem =>
                {
                    // Defaults that apply when the entry matches no definition: data type "object"
                    // and the template entry id as the key.
                    var dataType = "object";
                    var fieldKey = exportTemplateJsonItem.Id;
                    if (exportTemplateJsonItem.IsCustomField)
                    {
                        // Product custom-field definitions are checked before category ones, so a
                        // match in the product list decides the type and key.
                        var customFieldDefinition = _exportServiceHelper.GetCustomFieldDefinition(exportTemplateJsonItem, productCustomFields) 
                            ?? _exportServiceHelper.GetCustomFieldDefinition(exportTemplateJsonItem, categoryCustomFields);
                        if (customFieldDefinition != null)
                        {
                            // The enum name is lowercased to form the data type. The helper's key
                            // takes priority, and the template id is kept when the helper returns
                            // null.
                            dataType = customFieldDefinition.DataType.ToString().ToLower();
                            fieldKey = _exportServiceHelper.GetCustomFieldFieldKey(customFieldDefinition) ?? fieldKey;
                        }
                    }
                    else
                    {
                        var staticPropertyDefinition = _staticProperties.FirstOrDefault(property => property.Id == exportTemplateJsonItem.Id);
                        if (staticPropertyDefinition != null)
                        {
                            // For static properties only the type is taken from the definition,
                            // lowercased (for example String becomes "string"); the key stays the
                            // template entry id.
                            dataType = staticPropertyDefinition.Type.ToString().ToLower();
                        }
                    }

                    return new FieldSpec
                    {
                        FieldKey = fieldKey,
                        DataType = dataType
                    };
                });

            return fieldSpecs;
        }

        /// <summary>
        /// Returns one page of products in the given catalog that changed after latestModifiedTick,
        /// ordered by ModifiedUtc ascending, together with the total count for the same filter.
        /// </summary>
        public ExportItemModel GetItems(Base.Core.Data.Entities.ExportTemplate exportTemplate, string catalogId, long latestModifiedTick, int page, int take)
        {
            var exportItemModel = new ExportItemModel();
            // The tick value becomes a DateTime. The DateTime constructor throws
            // ArgumentOutOfRangeException for negative ticks or ticks above DateTime.MaxValue.
            var latestDateTime = new DateTime(latestModifiedTick);
            // Because of the strict greater-than, a product whose ModifiedUtc equals the given
            // tick is excluded. A product qualifies only if at least one of its non-deleted
            // variants is linked to catalogId.
            var products = _storage.Products.Where(product =>
                product.TenantId == exportTemplate.TenantId &&
                product.ModifiedUtc > latestDateTime &&
                product.DeletedUtc == null &&
                product.ProductVariants.Any(
                    productVariant => productVariant.DeletedUtc == null && productVariant.CatalogProductVariants.Any(
                        catalogProductVariant => catalogProductVariant.CatalogId == catalogId))
            ).OrderBy(product => product.ModifiedUtc);
            // The count runs as its own query over the full filter before paging, so it reports
            // every match and not only this page.
            exportItemModel.TotalNumberOfItems = products.Count();
            // Pages are 1-based, and zero or negative pages are treated as page 1. For example,
            // page 3 with take 50 skips 100 and returns products 101 to 150.
            var pageOfProducts = products.Skip(Math.Max(page - 1, 0) * take).Take(take).ToList();
            // When the page is empty, the model carries only TotalNumberOfItems, and
            // HighestResultModifiedTick is left unset.
            if (pageOfProducts.Count == 0)
            {
                return exportItemModel;
            }

            var exportTemplateJsonItems = JsonConvert.DeserializeObject<List<ExportTemplateJsonItem>>(exportTemplate.PropertiesReadableJson);
            var flattenedExportTemplateJsonItems = _exportServiceHelper.Flatten(exportTemplateJsonItems).ToList();
            // Only custom fields the template actually references are kept. Both filters below are
            // deferred and are evaluated against the materialised flattened list each time they
            // are enumerated.
            IEnumerable<string> exportCustomFieldIds = flattenedExportTemplateJsonItems.Where(exportField => exportField.IsCustomField)
                .Select(exportField => exportField.Id);
            var productCustomFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId, exportTemplate.TenantId)
                .Where(authCustomFieldModel => exportCustomFieldIds.Contains(authCustomFieldModel.CustomFieldId));
            var categoryCustomFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId, exportTemplate.TenantId)
                .Where(authCustomFieldModel => exportCustomFieldIds.Contains(authCustomFieldModel.CustomFieldId));

            // These stay empty when the page has no usable ids, so the per-field lookups below
            // then find no values.
            List<CustomFieldWithValueModel> productCustomFieldValues = [];
            List<CustomFieldWithValueModel> categoryCustomFieldValues = [];

            // Products with a null or empty ProductId are left out of the value lookup.
            var productIds = pageOfProducts
                .Where(product => !string.IsNullOrEmpty(product.ProductId))
                .Select(product => product.ProductId);
            if (productIds.Any())
            {
                productCustomFieldValues = _customFieldValueService.GetCustomFieldsWithValues(productIds
                    , CustomFieldEntityId, exportTemplate.TenantId
                    , productCustomFields.Select(customField => customField.CustomFieldId));
            }

            // Products without a category add nothing here. Several products that share a category
            // each contribute the same CategoryId.
            var categoryIds = pageOfProducts
                .Where(product => !string.IsNullOrEmpty(product.CategoryId))
                .Select(product => product.CategoryId);
            if (categoryIds.Any())
            {
                categoryCustomFieldValues = _customFieldValueService.GetCustomFieldsWithValues(categoryIds
                    , PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId, exportTemplate.TenantId
                    , categoryCustomFields.Select(customField => customField.CustomFieldId));
            }

            // Tracks the largest ModifiedUtc tick on the page. Because of the strict filter above,
            // passing this value back as latestModifiedTick excludes every product up to and
            // including it.
            long highestResultModifiedTick = 0;
            foreach (var product in pageOfProducts)
            {
                // Each item gets one field per flattened template entry, in template order.
                var item = new Item
                {
                    Id = product.ProductId,
                    Modified = product.ModifiedUtc,
                    ModifiedTick = product.ModifiedUtc.Ticks.ToString(),
                    Fields = flattenedExportTemplateJsonItems.Select(exportField =>
                        {
                            var fieldKey = exportField.Id;
                            object? fieldValue = null;
                            if (exportField.IsCustomField)
                            {
                                // Product CF
                                var productCustomFieldWithValue =
                                    _exportServiceHelper.GetCustomFieldWithValueByCustomFieldId(exportField.Id,
                                        product.ProductId,
                                        productCustomFieldValues);
                                // A product's own value takes priority. The category value is
                                // looked up only when the product has no value for this field id.
                                if (productCustomFieldWithValue == null)
                                {
                                    // Category CF
                                    productCustomFieldWithValue =
                                        _exportServiceHelper.GetCustomFieldWithValueByCustomFieldId(exportField.Id,
                                            product.CategoryId,
                                            categoryCustomFieldValues);
                                }

                                if (productCustomFieldWithValue != null)
                                {
                                    return _exportServiceHelper.GenerateFieldValue(productCustomFieldWithValue, fieldKey);
                                }

                                // When no value exists, the definition, looked up in the product
                                // list first and then the category list, is passed to the
                                // GenerateFieldValue overload to build the field.
                                var customFieldDefinition = _exportServiceHelper.GetCustomFieldDefinition(exportField, productCustomFields)
                                                                             ?? _exportServiceHelper.GetCustomFieldDefinition(exportField, categoryCustomFields);
                                if (customFieldDefinition != null)
                                {
                                    return _exportServiceHelper.GenerateFieldValue(customFieldDefinition, fieldKey);
                                }
                            }
                            else
                            {
                                // static fields
                                fieldValue = GetStaticPropertyValue(exportField.Id, product);
                            }

                            // Reached for static fields and for custom fields with neither a value
                            // nor a definition. The latter come back with a null value under the
                            // template id.
                            return new FieldValue
                            {
                                FieldKey = fieldKey,
                                Value = fieldValue
                            };
                        }).ToList()
                };

                highestResultModifiedTick = Math.Max(product.ModifiedUtc.Ticks, highestResultModifiedTick);
                exportItemModel.Items.Add(item);
            }

            exportItemModel.HighestResultModifiedTick = highestResultModifiedTick.ToString();
            return exportItemModel;
        }

        /// <summary>
        /// Builds the output column by column: each data item holds one Values list with one entry
        /// per product, in the order of the products list. Entry i of every column therefore
        /// belongs to products[i].
        /// </summary>
        private List<ExportTemplateDataItem> GetExportTemplateDataItemByMatchingItems(List<Product> products, List<string> customFieldIds, string tenantId)
        {
            var friendlyId = new ExportTemplateDataItem
            {
                PropertyId = _pr_friendlyIdProperty.Id,
                FieldKey = _pr_friendlyIdProperty.Id
            };
            var name = new ExportTemplateDataItem
            {
                PropertyId = _pr_nameProperty.Id,
                FieldKey = _pr_nameProperty.Id
            };
            var description = new ExportTemplateDataItem
            {
                PropertyId = _pr_descriptionProperty.Id,
                FieldKey = _pr_descriptionProperty.Id
            };

            var caId = new ExportTemplateDataItem
            {
                PropertyId = _ca_idProperty.Id,
                FieldKey = _ca_idProperty.Id
            };
            var caName = new ExportTemplateDataItem
            {
                PropertyId = _ca_nameProperty.Id,
                FieldKey = _ca_nameProperty.Id
            };
            var caDescription = new ExportTemplateDataItem
            {
                PropertyId = _ca_descriptionProperty.Id,
                FieldKey = _ca_descriptionProperty.Id
            };

            foreach (var product in products)
            {
                // Category is null for products without one, and the category columns then receive
                // empty strings.
                var category = product.Category;

                // Null texts become empty strings, so every column stays the same length as the
                // product list.
                friendlyId.Values.Add(product?.FriendlyId ?? "");
                name.Values.Add(product?.Name ?? "");
                description.Values.Add(product?.Description ?? "");

                caId.Values.Add(category?.FriendlyId ?? "");
                caName.Values.Add(category?.Name ?? "");
                caDescription.Values.Add(category?.Description ?? "");
            }

            // The six static columns are always present, in this fixed order, whatever
            // customFieldIds contains.
            var items = new List<ExportTemplateDataItem>
            {
                friendlyId, name, description
                , caId, caName, caDescription
        };

            // Custom-field columns are added only when customFieldIds is not null, one per id in
            // the given order, including duplicates.
            if (customFieldIds != null)
            {
                // All string values of both entity types are loaded once for the whole tenant and
                // then matched in memory by custom field id and entity id.
                var productCustomFieldValues = _customFieldValueService.GetCustomFieldsWithStringValues(CustomFieldEntityId, tenantId);
                var categoryCustomFieldValues = _customFieldValueService.GetCustomFieldsWithStringValues(PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId, tenantId);
                var productCustomFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId, tenantId);
                var categoryCustomFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId, tenantId);

                foreach (var customFieldId in customFieldIds)
                {
                    // Both values start empty and are filled through ref by ApplyCustomFieldInfo.
                    // If neither definition list supplies a key, the column's FieldKey stays the
                    // empty string.
                    var fieldKey = "";
                    var isDropdownField = false;

                    _exportServiceHelper.ApplyCustomFieldInfo(productCustomFields, customFieldId, ref fieldKey,
                        ref isDropdownField);

                    // The category definitions are consulted when the product definitions gave no
                    // key, or did not mark the field as a dropdown field.
                    if (string.IsNullOrEmpty(fieldKey) || !isDropdownField)
                    {
                        _exportServiceHelper.ApplyCustomFieldInfo(categoryCustomFields, customFieldId, ref fieldKey,
                           ref isDropdownField);
                    }

                    var exportTemplateDataItem = new ExportTemplateDataItem
                    {
                        PropertyId = customFieldId,
                        FieldKey = fieldKey
                    };

                    foreach (var item in products)
                    {
                        // A product value for this field wins over a category value. Entity ids
                        // are compared directly, so a product without a category matches only a
                        // category value whose EntityId is also null.
                        var customFieldWithStringValueModel = productCustomFieldValues.FirstOrDefault(x =>
                                                                  x.CustomFieldId == customFieldId && x.EntityId == item.ProductId)
                                                              ?? categoryCustomFieldValues.FirstOrDefault(x =>
                                                                  x.CustomFieldId == customFieldId && x.EntityId == item.CategoryId);

                        // A product with no value in either list gets an empty string, which keeps
                        // the column aligned with the products.
                        var value = customFieldWithStringValueModel != null ? customFieldWithStringValueModel.Value : "";
                        // Only non-empty dropdown values are normalised, and an empty value stays
                        // as an empty string.
                        if (isDropdownField && !string.IsNullOrEmpty(value))
                        {
                            value = _exportServiceHelper.NormalizeFieldValue(value);
                        }

                        exportTemplateDataItem.Values.Add(value);
                    }

                    items.Add(exportTemplateDataItem);
                }
            }

            return items;
        }

        /// <summary>
        /// Maps a static property id to the matching product or category text. Ids that match none
        /// of the six properties, or a missing category, give null.
        /// </summary>
        private object? GetStaticPropertyValue(string staticFieldId, Product product)
        {
            var category = product.Category;
            var value = staticFieldId switch
            {
                var id when id == _pr_friendlyIdProperty.Id => product?.FriendlyId,
                var id when id == _pr_descriptionProperty.Id => product?.Description,
                var id when id == _pr_nameProperty.Id => product?.Name,

                var id when id == _ca_idProperty.Id => category?.FriendlyId,
                var id when id == _ca_descriptionProperty.Id => category?.Description,
                var id when id == _ca_nameProperty.Id => category?.Name,

                _ => null
            };
            return value;
        }
    }
}
