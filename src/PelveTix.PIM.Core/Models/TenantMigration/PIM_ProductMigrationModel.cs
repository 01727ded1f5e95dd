/*
 * A migrated product: the shared migration fields plus the id of its category.
 */
using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Core.Models.TenantMigration;

public class PIM_ProductMigrationModel : PIM_MigrationModel
{
	public PIM_ProductMigrationModel() { }
	public string? CategoryId { get; set; }
}
