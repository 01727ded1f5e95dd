/*
 * Join row keyed by vendor id and variant id together, with a required TenantId column and cascade
 * delete from both sides.
 */
namespace PelveTix.PIM.Core.Data.Entities
{
    /// <summary>Links a vendor to a product variant.</summary>
    public class VendorProductVariant
    {
        public string TenantId { get; set; }
        public string VendorId { get; set; }
        public virtual Vendor Vendor { get; set; }
        public string ProductVariantId { get; set; }
        public virtual ProductVariant ProductVariant { get; set; }
    }
}
