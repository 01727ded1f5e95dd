/*
 * Exposes vendors to the export-template system in two shapes. GetData and GetAllEntitiesData
 * return column-oriented items: one value list per property, aligned by vendor position. GetItems
 * returns paged, row-oriented items for incremental export. Nine fixed vendor and address
 * properties are combined with the tenant's vendor custom fields, which come from
 * ICustomFieldService. Vendor rows come from IPIMStorage, filtered to one tenant, excluding rows
 * with DeletedUtc set, and loaded with Address so the address columns can be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using PelveTix.Auth.Contract.Models;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.API;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Models.CustomField;
using PelveTix.Shared.Core.Models.ExportTemplate;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Services.ExportTemplate;

namespace PelveTix.PIM.Server.Code.ExportTemplates
{
    /// <summary>
    /// Serves both interfaces from the same static property definitions, so a property id means the
    /// same column whether it is used for template data or for paged export items.
    /// </summary>
    public class VendorExportService : IExportTemplateEntityService, IExportAPIDataService
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CustomFieldEntityId { get; set; }
        /// <summary>
        /// Holds the nine static property fields below and is filled in the constructor; any new
        /// static property must be added here, in GetExportTemplateDataItemByMatchingItems and in
        /// GetStaticPropertyValue to be exported everywhere.
        /// </summary>
        private readonly List<ExportTemplateEntityProperty> _staticProperties;
        /// <summary>
        /// Sort orders run from 40 to 120 in steps of 10, which keeps the static properties ahead
        /// of custom fields (sort order 10000) when ordered by SortOrder.
        /// </summary>
        private readonly ExportTemplateEntityProperty _vendor_idProperty = new ExportTemplateEntityProperty("vendor_internal_id", "Vendor - Id", 40, ExportTemplateEntityPropertyType.String, false, true);
        private readonly ExportTemplateEntityProperty _vendor_nameProperty = new ExportTemplateEntityProperty("vendor_internal_name", "Vendor - Name", 50, ExportTemplateEntityPropertyType.String, false, true);
        private readonly ExportTemplateEntityProperty _vendor_descriptionProperty = new ExportTemplateEntityProperty("vendor_internal_description", "Vendor - Description", 60, ExportTemplateEntityPropertyType.String, false, true);
        private readonly ExportTemplateEntityProperty _vendor_addressIdProperty = new ExportTemplateEntityProperty("vendor_internal_address_id", "Vendor - Address Id", 70, ExportTemplateEntityPropertyType.String, false, true);
        private readonly ExportTemplateEntityProperty _vendor_addressNameProperty = new ExportTemplateEntityProperty("vendor_internal_address_name", "Vendor - Address Name", 80, ExportTemplateEntityPropertyType.String, false, true);
        private readonly ExportTemplateEntityProperty _vendor_addressStreetProperty = new ExportTemplateEntityProperty("vendor_internal_address_street", "Vendor - Address Street", 90, ExportTemplateEntityPropertyType.String, false, true);
        private readonly ExportTemplateEntityProperty _vendor_addressPostalCodeProperty = new ExportTemplateEntityProperty("vendor_internal_address_postalcode", "Vendor - Address PostalCode", 100, ExportTemplateEntityPropertyType.String, false, true);
        private readonly ExportTemplateEntityProperty _vendor_addressCountryCodeProperty = new ExportTemplateEntityProperty("vendor_internal_address_countrycode", "Vendor - Address CountryCode", 110, ExportTemplateEntityPropertyType.String, false, true);
        private readonly ExportTemplateEntityProperty _vendor_addressCityProperty = new ExportTemplateEntityProperty("vendor_internal_address_city", "Vendor - Address City", 120, ExportTemplateEntityPropertyType.String, false, true);
        private readonly IPIMStorage _storage;
        private readonly ICustomFieldService _customFieldService;
        private readonly ICustomFieldValueService _customFieldValueService;
        private readonly ExportServiceHelper _exportServiceHelper;

        public VendorExportService(
            IPIMStorage storage,
            ICustomFieldService customFieldService,
            ICustomFieldValueService customFieldValueService,
            ExportServiceHelper exportServiceHelper
        )
        {
            Id = VendorExportTemplateHelper.Id;
            Name = "Vendors";
            CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityVendorDefinition.CustomFieldEntityDefinitionId;
            // The list order here does not matter to callers, because every reader sorts it by
            // SortOrder or matches by Id.
            _staticProperties = new List<ExportTemplateEntityProperty> { _vendor_idProperty, _vendor_nameProperty, _vendor_descriptionProperty, _vendor_addressIdProperty, _vendor_addressNameProperty, _vendor_addressStreetProperty, _vendor_addressPostalCodeProperty, _vendor_addressCountryCodeProperty, _vendor_addressCityProperty };
            _storage = storage;
            _customFieldService = customFieldService;
            _customFieldValueService = customFieldValueService;
            _exportServiceHelper = exportServiceHelper;
        }

        /// <summary>
        /// The first sort by SortOrder is followed by a final sort by Name, so the returned list is
        /// alphabetical by display name, e.g. "Vendor - Address City" comes before "Vendor - Id",
        /// with custom fields mixed in among the static ones.
        /// </summary>
        public List<ExportTemplateEntityProperty> GetAllProperties(string tenantId)
        {
            List<ExportTemplateEntityProperty> properties = _staticProperties.OrderBy(x => x.SortOrder).ToList();
            properties.AddRange(GetCustomFields(tenantId));
            return properties.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Each custom field becomes a property whose Id is the custom field id and whose name
        /// carries the same "Vendor - " prefix as the static properties, so they sort alongside
        /// them by name.
        /// </summary>
        public List<ExportTemplateEntityProperty> GetCustomFields(string tenantId)
        {
            List<AuthCustomFieldModel> customFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityVendorDefinition.CustomFieldEntityDefinitionId, tenantId);
            return customFields
                .Select(x => new ExportTemplateEntityProperty(x.CustomFieldId, "Vendor - " + x.Title, 10000))
                .ToList();
        }

        /// <summary>
        /// A null or empty id list is rejected with a plain Exception rather than returning an
        /// empty result.
        /// </summary>
        public List<ExportTemplateDataItem> GetData(List<string> entityIds, List<string>? customFieldIds, Dictionary<string, string> customParameters, string tenantId)
        {
            if (entityIds is null || !entityIds.Any())
            {
                throw new Exception("entityIds list is null or empty");
            }

            // Ids that are unknown, belong to another tenant or point to a deleted vendor are
            // dropped silently, so the result can hold fewer vendors than entityIds. There is no
            // OrderBy, so the value order is not tied to the order of entityIds.
            HashSet<string> entityIdSet = new HashSet<string>(entityIds);
            var vendors = _storage.Vendors.Where(vendor => entityIdSet.Contains(vendor.VendorId) && vendor.TenantId == tenantId && vendor.DeletedUtc == null).Include(vendor => vendor.Address).ToList();

            return GetExportTemplateDataItemByMatchingItems(vendors, customFieldIds, tenantId);
        }

        /// <summary>
        /// Same shape as GetData but over every non-deleted vendor of the tenant, so the value
        /// lists can be long.
        /// </summary>
        public List<ExportTemplateDataItem> GetAllEntitiesData(List<string>? customFieldIds, Dictionary<string, string> customParameters, string tenantId)
        {
            var vendors = _storage.Vendors.Where(vendor => vendor.TenantId == tenantId && vendor.DeletedUtc == null).Include(vendor => vendor.Address).ToList();

            return GetExportTemplateDataItemByMatchingItems(vendors, customFieldIds, tenantId);
        }

        /// <summary>
        /// Returns a new list sorted by SortOrder (40 to 120), so callers may reorder or extend it
        /// without touching _staticProperties; the property objects themselves are shared.
        /// </summary>
        public List<ExportTemplateEntityProperty> GetStaticProperties()
        {
            return _staticProperties.OrderBy(x => x.SortOrder).ToList();
        }

        /// <summary>
        /// Maps every flattened template field to a key and a data type. The type falls back to
        /// "object" when a custom field definition is not found or the static id is unknown.
        /// </summary>
        public IEnumerable<FieldSpec> GetFieldSpecs(ExportTemplate exportTemplate)
        {
            List<ExportTemplateJsonItem> exportFields = JsonConvert.DeserializeObject<List<ExportTemplateJsonItem>>(exportTemplate.PropertiesReadableJson);
            List<AuthCustomFieldModel> vendorCustomFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityVendorDefinition.CustomFieldEntityDefinitionId, exportTemplate.TenantId);
            // The Select is deferred, so the lambda runs again each time the returned sequence is
            // enumerated, although the JSON parse and the custom-field fetch above happen only
            // once per call.
            IEnumerable<FieldSpec> fieldSpecs = _exportServiceHelper.Flatten(exportFields)
                .Select(exportTemplateJsonItem =>
                {
                    string dataType = "object";
                    string fieldKey = exportTemplateJsonItem.Id;
                    if (exportTemplateJsonItem.IsCustomField)
                    {
                        AuthCustomFieldModel authCustomField = _exportServiceHelper.GetCustomFieldDefinition(exportTemplateJsonItem, vendorCustomFields);
                        if (authCustomField != null)
                        {
                            // The type is the enum name lowercased, so a static property of
                            // ExportTemplateEntityPropertyType.String reports "string".
                            dataType = authCustomField.DataType.ToString().ToLower();
                            // The helper may supply a different key for a custom field; if it
                            // returns null, the template item's id is kept.
                            fieldKey = _exportServiceHelper.GetCustomFieldFieldKey(authCustomField) ?? fieldKey;
                        }
                    }
                    else
                    {
                        ExportTemplateEntityProperty property = _staticProperties.FirstOrDefault(property => property.Id == exportTemplateJsonItem.Id);
                        if (property != null)
                        {
                            dataType = property.Type.ToString().ToLower();
                        }
                    }

                    return new FieldSpec()
                    {
                        FieldKey = fieldKey,
                        DataType = dataType,
                    };
                });
            return fieldSpecs;
        }

        /// <summary>
        /// Returns one page of vendors modified after latestModifiedTick, ordered by ModifiedUtc
        /// ascending. Each item carries one FieldValue per flattened template field.
        /// </summary>
        public ExportItemModel GetItems(ExportTemplate exportTemplate, string catalogId, long latestModifiedTick, int page, int take)
        {
            ExportItemModel result = new ExportItemModel();
            // The comparison below is strictly greater, so a vendor whose ModifiedUtc equals
            // exactly this tick is not returned.
            DateTime latestDateTime = new DateTime(latestModifiedTick);
            IOrderedQueryable<PelveTix.PIM.Core.Data.Entities.Vendor> vendors = _storage.Vendors.Where(vendor => vendor.TenantId == exportTemplate.TenantId && vendor.ModifiedUtc > latestDateTime && vendor.DeletedUtc == null).Include(vendor => vendor.Address).OrderBy(vendor => vendor.ModifiedUtc);
            result.TotalNumberOfItems = vendors.Count(); // total number of vendors that haven't been exported have to be exported
            // page is 1-based and values of 0 or less act as page 1. For example, page 3 with take
            // 50 skips 100 vendors and returns at most the next 50.
            List<PelveTix.PIM.Core.Data.Entities.Vendor> vendorsPage = vendors.Skip(Math.Max(page - 1, 0) * take).Take(take).ToList();
            // An empty page returns TotalNumberOfItems but no items, and HighestResultModifiedTick
            // is left unset.
            if (vendorsPage.Count == 0)
            {
                return result;
            }
            List<ExportTemplateJsonItem> exportFields = JsonConvert.DeserializeObject<List<ExportTemplateJsonItem>>(exportTemplate.PropertiesReadableJson);
            IEnumerable<ExportTemplateJsonItem> exportFlatFields = _exportServiceHelper.Flatten(exportFields);
            // Deferred query over the flattened fields; it is enumerated by the Contains check in
            // the next statement's filter.
            IEnumerable<string> exportCustomFieldIds = exportFlatFields.Where(exportField => exportField.IsCustomField).Select(exportField => exportField.Id);
            // Keeps only the tenant's vendor custom fields that the template actually uses, so
            // values are fetched just for those.
            IEnumerable<AuthCustomFieldModel> vendorCustomFields = _customFieldService.GetCustomFieldsByEntity(PIMCoreAppConfigDefinition.CustomFieldEntityVendorDefinition.CustomFieldEntityDefinitionId, exportTemplate.TenantId).Where(authCustomFieldModel => exportCustomFieldIds.Contains(authCustomFieldModel.CustomFieldId));
            List<CustomFieldWithValueModel> vendorCustomFieldValues = new List<CustomFieldWithValueModel>();
            // Vendors with a null or empty VendorId are left out of the value lookup; their custom
            // fields fall back to definitions or null below.
            IEnumerable<string> vendorIds = vendorsPage.Where(vendor => !string.IsNullOrEmpty(vendor.VendorId)).Select(vendor => vendor.VendorId);
            // Skips the value service entirely when no usable ids remain, leaving
            // vendorCustomFieldValues empty.
            if (vendorIds.Any())
            {
                vendorCustomFieldValues = _customFieldValueService.GetCustomFieldsWithValues(vendorIds, CustomFieldEntityId, exportTemplate.TenantId, vendorCustomFields.Select(customField => customField.CustomFieldId), null);
            }

            // Because the page is sorted by ModifiedUtc ascending, the maximum computed in the
            // loop equals the tick of the last vendor on the page.
            long highestResultModifiedTick = 0;
            foreach (PelveTix.PIM.Core.Data.Entities.Vendor vendor in vendorsPage)
            {
                Item item = new Item()
                {
                    Id = vendor.VendorId,
                    Modified = vendor.ModifiedUtc,
                    ModifiedTick = vendor.ModifiedUtc.Ticks.ToString(),
                    Fields = exportFlatFields.Select(exportField =>
                    {
                        // A custom field tries a stored value for this vendor first, then a
                        // definition-only value. If neither is found, it falls through to the
                        // null-valued FieldValue at the end.
                        string fieldKey = exportField.Id;
                        object value = null;
                        if (exportField.IsCustomField)
                        {
                            CustomFieldWithValueModel customFieldWithValue = _exportServiceHelper.GetCustomFieldWithValueByCustomFieldId(exportField.Id, vendor.VendorId, vendorCustomFieldValues);
                            if (customFieldWithValue != null)
                            {
                                return _exportServiceHelper.GenerateFieldValue(customFieldWithValue, fieldKey);
                            }

                            AuthCustomFieldModel authCustomField = _exportServiceHelper.GetCustomFieldDefinition(exportField, vendorCustomFields);
                            if (authCustomField != null)
                            {
                                return _exportServiceHelper.GenerateFieldValue(authCustomField, fieldKey);
                            }
                        }
                        else
                        {
                            // Static ids not known to GetStaticPropertyValue yield a null value
                            // rather than an error.
                            value = GetStaticPropertyValue(exportField.Id, vendor);
                        }

                        return new FieldValue()
                        {
                            FieldKey = fieldKey,
                            Value = value
                        };
                    }).ToList()
                };
                highestResultModifiedTick = Math.Max(vendor.ModifiedUtc.Ticks, highestResultModifiedTick);
                result.Items.Add(item);
            }

            result.HighestResultModifiedTick = highestResultModifiedTick.ToString();
            return result;
        }

        /// <summary>
        /// Builds nine static columns in a fixed order and gives each one entry per vendor, using
        /// "" for null vendors or addresses. All columns therefore have the same length, and index
        /// i in every Values list refers to vendors[i].
        /// </summary>
        private List<ExportTemplateDataItem> GetExportTemplateDataItemByMatchingItems(List<PelveTix.PIM.Core.Data.Entities.Vendor> vendors, List<string> customFieldIds, string tenantId)
        {
            // The empty collection initializer creates no list and calls no Add; it relies on
            // ExportTemplateDataItem already holding a non-null Values list for the Add calls
            // below.
            ExportTemplateDataItem property_vendor_id = new ExportTemplateDataItem() { PropertyId = _vendor_idProperty.Id, Values = { } };
            ExportTemplateDataItem property_vendor_name = new ExportTemplateDataItem() { PropertyId = _vendor_nameProperty.Id, Values = { } };
            ExportTemplateDataItem property_vendor_description = new ExportTemplateDataItem() { PropertyId = _vendor_descriptionProperty.Id, Values = { } };
            ExportTemplateDataItem property_vendor_addressId = new ExportTemplateDataItem() { PropertyId = _vendor_addressIdProperty.Id, Values = { } };
            ExportTemplateDataItem property_vendor_addressName = new ExportTemplateDataItem() { PropertyId = _vendor_addressNameProperty.Id, Values = { } };
            ExportTemplateDataItem property_vendor_addressStreet = new ExportTemplateDataItem() { PropertyId = _vendor_addressStreetProperty.Id, Values = { } };
            ExportTemplateDataItem property_vendor_addressPostalCode = new ExportTemplateDataItem() { PropertyId = _vendor_addressPostalCodeProperty.Id, Values = { } };
            ExportTemplateDataItem property_vendor_addressCountryCode = new ExportTemplateDataItem() { PropertyId = _vendor_addressCountryCodeProperty.Id, Values = { } };
            ExportTemplateDataItem property_vendor_addressCity = new ExportTemplateDataItem() { PropertyId = _vendor_addressCityProperty.Id, Values = { } };

            foreach (PelveTix.PIM.Core.Data.Entities.Vendor vendor in vendors)
            {
                // The id column is filled from FriendlyId, not VendorId, while custom-field
                // matching below uses VendorId.
                property_vendor_id.Values.Add(vendor?.FriendlyId ?? "");
                property_vendor_name.Values.Add(vendor?.Name ?? "");
                property_vendor_description.Values.Add(vendor?.Description ?? "");
                property_vendor_addressId.Values.Add(vendor?.Address?.Id ?? "");
                property_vendor_addressName.Values.Add(vendor?.Address?.Name ?? "");
                property_vendor_addressStreet.Values.Add(vendor?.Address?.Street ?? "");
                property_vendor_addressPostalCode.Values.Add(vendor?.Address?.PostalCode ?? "");
                property_vendor_addressCountryCode.Values.Add(vendor?.Address?.CountryCode ?? "");
                property_vendor_addressCity.Values.Add(vendor?.Address?.City ?? "");
            }

            List<ExportTemplateDataItem> items = new List<ExportTemplateDataItem> { property_vendor_id, property_vendor_name, property_vendor_description, property_vendor_addressId, property_vendor_addressName, property_vendor_addressStreet, property_vendor_addressPostalCode, property_vendor_addressCountryCode, property_vendor_addressCity };

            // Custom columns are added only when customFieldIds is non-null. An empty list adds no
            // columns but still fetches the values.
            if (customFieldIds != null)
            {
                // Fetches string values for the whole vendor entity of the tenant, not only for
                // the vendors passed in; the loop below picks out the matching ones.
                List<CustomFieldWithStringValueModel> vendorCustomFieldValues = _customFieldValueService.GetCustomFieldsWithStringValues(CustomFieldEntityId, tenantId, null);
                foreach (string customFieldId in customFieldIds)
                {
                    ExportTemplateDataItem property = new ExportTemplateDataItem() { PropertyId = customFieldId, Values = { } };
                    foreach (PelveTix.PIM.Core.Data.Entities.Vendor item in vendors)
                    {
                        // Linear search for each vendor and field, matching both custom field id
                        // and VendorId; the first match wins if duplicates exist, and a missing
                        // value becomes "" to keep the column aligned with the static ones.
                        CustomFieldWithStringValueModel vendorCustomFieldValue = vendorCustomFieldValues.FirstOrDefault(x => x.CustomFieldId == customFieldId && x.EntityId == item.VendorId);
                        property.Values.Add(vendorCustomFieldValue?.Value ?? "");
                    }

                    items.Add(property);
                }
            }

            return items;
        }

        /// <summary>
        /// Property ids are instance fields, not constants, so the switch matches them through "var
        /// _ when" guards instead of constant case labels. Null is returned for an unknown id, a
        /// null vendor or a missing address.
        /// </summary>
        private object GetStaticPropertyValue(string staticFieldId, PelveTix.PIM.Core.Data.Entities.Vendor vendor)
        {
            switch (staticFieldId)
            {
                case var _ when staticFieldId == _vendor_idProperty.Id:
                    return vendor?.FriendlyId;
                case var _ when staticFieldId == _vendor_nameProperty.Id:
                    return vendor?.Name;
                case var _ when staticFieldId == _vendor_descriptionProperty.Id:
                    return vendor?.Description;
                case var _ when staticFieldId == _vendor_addressIdProperty.Id:
                    return vendor?.Address?.Id;
                case var _ when staticFieldId == _vendor_addressNameProperty.Id:
                    return vendor?.Address?.Name;
                case var _ when staticFieldId == _vendor_addressStreetProperty.Id:
                    return vendor?.Address?.Street;
                case var _ when staticFieldId == _vendor_addressPostalCodeProperty.Id:
                    return vendor?.Address?.PostalCode;
                case var _ when staticFieldId == _vendor_addressCountryCodeProperty.Id:
                    return vendor?.Address?.CountryCode;
                case var _ when staticFieldId == _vendor_addressCityProperty.Id:
                    return vendor?.Address?.City;
                default:
                    return null;
            }
        }
    }
}
