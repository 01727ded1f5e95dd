using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Core.Models.ProductVariant
{
    /// <summary>A variant as lists show it, with its product's and category's ids and names.</summary>
    public class ProductVariantListModel
    {
        public string? ProductVariantId { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? FriendlyId { get; set; }
        public DateTime ModifiedUtc { get; set; }
        public string? CategoryId { get; set; }
        public string? CategoryName { get; set; }
        public string? ProductId { get; set; }
        public string? ProductName { get; set; }
        public DataEntrySource DataEntrySource { get; set; }
    }
}
