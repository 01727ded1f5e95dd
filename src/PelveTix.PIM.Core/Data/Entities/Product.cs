/*
 * Product entity with descriptive fields, an optional category, and the variants that point at it
 * through ProductId.
 */
using PelveTix.Shared.Core.Data;

namespace PelveTix.PIM.Core.Data.Entities
{
    public class Product : BaseEntity
    {
        public Product()
        {
        }

        public Product(string tenantId) : base(tenantId)
        {
        }

        public string ProductId { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }
        public string? FriendlyId { get; set; }
        public string? ExternalId { get; set; }
        public DataEntrySource DataEntrySource { get; set; }
        public DateTime? SyncDateUtc { get; set; }
        /// <summary>
        /// Optional; the migration's foreign key to Categories declares no cascade.
        /// </summary>
        public string? CategoryId { get; set; }
        public virtual Category? Category { get; set; }
        /// <summary>
        /// Starts empty on a new instance, so callers can add to it without a null check.
        /// </summary>
        public virtual ICollection<ProductVariant> ProductVariants { get; set; } = new List<ProductVariant>();
    }
}
