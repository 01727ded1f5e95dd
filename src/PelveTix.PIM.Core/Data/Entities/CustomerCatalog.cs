/*
 * Join row keyed by customer id and catalog id together; deleting either side deletes the row.
 */
namespace PelveTix.PIM.Core.Data.Entities
{
    /// <summary>Links a customer to a catalog.</summary>
    public class CustomerCatalog
    {
        public string TenantId { get; set; }
        public string CustomerId { get; set; }
        public virtual Customer Customer { get; set; }
        public string CatalogId { get; set; }
        public virtual Catalog Catalog { get; set; }
    }
}
