/*
 * Category entity with descriptive fields, entry source and sync time, plus the products that name
 * it through their optional CategoryId.
 */
using PelveTix.Shared.Core.Data;

namespace PelveTix.PIM.Core.Data.Entities
{
    public class Category : BaseEntity
    {
        public Category()
        {
        }

        public Category(string tenantId) : base(tenantId)
        {
        }

        public string CategoryId { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }
        public string? FriendlyId { get; set; }
        public string? ExternalId { get; set; }
        public DataEntrySource DataEntrySource { get; set; }
        public DateTime? SyncDateUtc { get; set; }
        /// <summary>
        /// Starts empty; a product with a null CategoryId belongs to no category.
        /// </summary>
        public virtual ICollection<Product> Products { get; set; } = new List<Product>();
    }
}
