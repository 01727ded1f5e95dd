using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Core.Models.TenantMigration;

/// <summary>
/// Has no columns of its own. Every field comes from PIM_MigrationModel.
/// </summary>
public class PIM_CatalogMigrationModel : PIM_MigrationModel
{
	//Empty model used for importing/exporting. Defines the table structure.
	public PIM_CatalogMigrationModel() { }
}
