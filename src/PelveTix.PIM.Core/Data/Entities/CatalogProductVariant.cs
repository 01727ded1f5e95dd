/*
 * Join row keyed by the pair of catalog id and variant id. It has no BaseEntity timestamps, so
 * TenantId is its only tenant marker.
 */
namespace PelveTix.PIM.Core.Data.Entities
{
    /// <summary>Links a catalog to a product variant.</summary>
    public class CatalogProductVariant
    {
        public string TenantId { get; set; }
        public string CatalogId { get; set; }
        public virtual Catalog Catalog { get; set; }
        public string ProductVariantId { get; set; }
        public virtual ProductVariant ProductVariant { get; set; }
    }
}
