/*
 * In-memory bundle of a tenant's PIM rows, with one list per table except addresses.
 */
using PelveTix.PIM.Core.Data.Entities;

namespace PelveTix.PIM.Core.Data.InMemory
{
    /// <summary>A tenant's PIM rows held in memory, ready to be loaded into the database.</summary>
    public class TenantData
    {
        /// <summary>
        /// Every list starts empty, so collection initializers like the one in PIMDemoDataSetup can
        /// add to it, and kinds that are not used stay empty rather than null. Addresses travel on
        /// the Address navigations of customers and vendors.
        /// </summary>
        public List<Customer> Customers { get; set; } = new();
        public List<Vendor> Vendors { get; set; } = new();
        public List<Catalog> Catalogs { get; set; } = new();
        public List<Category> Categories { get; set; } = new();
        public List<Product> Products { get; set; } = new();
        public List<ProductVariant> ProductVariants { get; set; } = new();
        public List<CustomerCatalog> CustomerCatalogs { get; set; } = new();
        public List<CatalogProductVariant> CatalogProductVariants { get; set; } = new();
        public List<VendorProductVariant> VendorProductVariants { get; set; } = new();
    }
}
