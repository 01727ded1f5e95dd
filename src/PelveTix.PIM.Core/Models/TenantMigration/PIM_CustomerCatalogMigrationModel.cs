/*
 * One customer-to-catalog link row in a tenant migration, identified by tenant, customer and
 * catalog ids.
 */
namespace PelveTix.PIM.Core.Models.TenantMigration;

public class PIM_CustomerCatalogMigrationModel
{
	public PIM_CustomerCatalogMigrationModel() { }

	public string? TenantId { get; set; }
	public string? CustomerId  { get; set; }
	public string? CatalogId  { get; set; }
}
