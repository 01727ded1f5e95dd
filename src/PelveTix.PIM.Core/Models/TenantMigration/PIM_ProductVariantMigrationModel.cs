/*
 * A migrated product variant: the shared migration fields, its product id, and a string list for
 * catalog links that starts empty.
 */
using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Core.Models.TenantMigration;

public class PIM_ProductVariantMigrationModel : PIM_MigrationModel
{
	public PIM_ProductVariantMigrationModel() { }
	public ICollection<string> CatalogProductVariants { get; set; } = new List<string>();
	public string? ProductId { get; set; }
}
