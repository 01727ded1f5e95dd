/*
 * Carries the input for adding a product: its ids, name and description, where the data came from,
 * an optional sync time, the category as a nested model or an id, and a list of custom field
 * values.
 */
using PelveTix.PIM.Core.Models.Category;
using PelveTix.PIM.Core.Services.Product;
using PelveTix.Shared.Core.Models.CustomField;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Data;


namespace PelveTix.PIM.Core.Models.Product
{
    public class ProductAddModel : ProductValidationModel
    {
        public ProductAddModel()
        {
            // The list starts empty rather than null, so callers can append or enumerate custom
            // field values without a null check.
            CustomFieldValues = new();
        }
        public string? ProductId { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
		public string? FriendlyId { get; set; }
		public string? ExternalId { get; set; }
        public string? TenantId { get; set; }
        public DataEntrySource DataEntrySource { get; set; }
        public DateTime? SyncDateUtc { get; set; }
        public CategoryGetModel? Category { get; set; }
        public string? CategoryId { get; set; }

        public List<AddCustomFieldValueModel> CustomFieldValues { get; set; }
    }
}
