/*
 * Input for creating a catalog, carrying its identity, sync metadata, the three export template
 * ids and custom field values, with validation rules inherited from CatalogValidationModel.
 */
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Services.Catalog;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Core.Models.Catalog
{
    public class CatalogAddModel : CatalogValidationModel
    {
        public string? CatalogId { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? FriendlyId { get; set; }
        public string? ExternalId { get; set; }
        public string? TenantId { get; set; }
        public DataEntrySource DataEntrySource { get; set; }
        public DateTime? SyncDateUtc { get; set; }
        public string? ExportTemplateId { get; set; }
        public string? ProductExportTemplateId { get; set; }
        public string? CategoryExportTemplateId { get; set; }
        /// <summary>
        /// Defaults to an empty list, so a model built without values still iterates without a null
        /// check.
        /// </summary>
        public List<AddCustomFieldValueModel> CustomFieldValues { get; set; } = new();
    }
}
