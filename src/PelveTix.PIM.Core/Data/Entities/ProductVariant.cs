/*
 * Product variant entity: descriptive fields, an optional parent product, and link rows to
 * catalogs and vendors.
 */
using PelveTix.Shared.Core.Data;

namespace PelveTix.PIM.Core.Data.Entities
{
    public class ProductVariant : BaseEntity
    {
        public ProductVariant()
        {
        }

        public ProductVariant(string tenantId) : base(tenantId)
        {
        }

        public string ProductVariantId { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }
        public string? FriendlyId { get; set; }
        public string? ExternalId { get; set; }
        public DataEntrySource DataEntrySource { get; set; }
        public DateTime? SyncDateUtc { get; set; }
        public string? ProductId { get; set; }
        /// <summary>
        /// ProductName is fed only by this navigation, not by ProductId: with ProductId set but
        /// Product null, ProductName is null.
        /// </summary>
        public virtual Product? Product { get; set; }
        /// <summary>The name of the variant's product, read through the navigation.</summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string? ProductName => Product?.Name;
        /// <summary>
        /// Both link tables cascade when the variant row is deleted. The migration indexes their
        /// ProductVariantId because it is the second column of their composite keys.
        /// </summary>
        public virtual ICollection<CatalogProductVariant> CatalogProductVariants { get; set; } = new List<CatalogProductVariant>();
        public virtual ICollection<VendorProductVariant> VendorProductVariants { get; set; } = new List<VendorProductVariant>();
    }
}
