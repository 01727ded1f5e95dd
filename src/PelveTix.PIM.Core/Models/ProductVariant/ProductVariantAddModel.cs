/*
 * Input for creating a product variant: identity, sync metadata, the optional owning ProductId and
 * custom field values, with validation rules from ProductVariantValidationModel.
 */
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Services.ProductVariant;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Core.Models.ProductVariant
{
    public class ProductVariantAddModel : ProductVariantValidationModel
    {
        public string? ProductVariantId { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? FriendlyId { get; set; }
        public string? ExternalId { get; set; }
        public string? TenantId { get; set; }
        public DataEntrySource DataEntrySource { get; set; }
        public DateTime? SyncDateUtc { get; set; }
        public string? ProductId { get; set; }
        /// <summary>
        /// Initialized to an empty list so it is never null by default.
        /// </summary>
        public List<AddCustomFieldValueModel> CustomFieldValues { get; set; } = new();
    }
}
