/*
 * Shared shape of migrated PIM entities: ids, tenant, name, description and external id.
 * DataEntrySource has no setter and always reports TenantMigration.
 */
using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Core.Models.TenantMigration;

public class PIM_MigrationModel
{
	public PIM_MigrationModel() { }

	public string? Id { get; set; }
	public string? FriendlyId { get; set; }
	public string? TenantId { get; set; }
	public string? Name { get; set; }
	public string? Description { get; set; }
	public string? ExternalId { get; set; }
	public DataEntrySource DataEntrySource => DataEntrySource.TenantMigration;
}
