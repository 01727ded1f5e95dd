/*
 * One catalog-to-product-variant link row in a tenant migration, identified by tenant, catalog and
 * variant ids.
 */
namespace PelveTix.PIM.Core.Models.TenantMigration;

public class PIM_CatalogProductVariantMigrationModel
{
	public PIM_CatalogProductVariantMigrationModel() { }

	public string? TenantId { get; set; }
	public string? CatalogId  { get; set; }
	public string? ProductVariantId  { get; set; }
}
