using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.Address;
using PelveTix.PIM.Core.Services.Customer;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Core.Models.Customer;

/// <summary>
/// Input for updating a customer. CustomFieldValues and Address start as empty instances, so neither
/// is null on a new model.
/// </summary>
public class CustomerUpdateModel : CustomerValidationModel
{
    public CustomerUpdateModel()
    {
        CustomFieldValues = new();
    }

    public string? CustomerId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? FriendlyId { get; set; }
    public string? ExternalId { get; set; }
    public string? TenantId { get; set; }
    public DataEntrySource DataEntrySource { get; set; }
    public DateTime? SyncDateUtc { get; set; }
    public DateTime ModifiedUtcDate { get; set; }
    public AddressUpdateModel Address { get; set; } = new();
    public string? OrganizationNumber { get; set; }
    public string? GLN { get; set; }
    public List<AddCustomFieldValueModel> CustomFieldValues { get; set; }
}
