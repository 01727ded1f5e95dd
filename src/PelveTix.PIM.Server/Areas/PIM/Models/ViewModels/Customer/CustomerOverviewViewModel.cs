/*
 * Customer details for an overview page, with helpers that report whether contact or address data
 * exists.
 */
using PelveTix.Base.Server.Areas.Admin.Models.ViewModels.FileUpload;
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Customer;

public class CustomerOverviewViewModel : CustomFieldModel
{
    public CustomerGetModel Customer { get; set; }
    public string? TenantId { get; set; }
    public FileActionPanelOptionalSettings FileActionPanelOptionalSettings { get; set; }
    /// <summary>
    /// True when the phone number or email is non-empty. Throws if Customer or its Address is null.
    /// </summary>
    public bool HasContactInfo()
    {
        return !string.IsNullOrEmpty(this.Customer.Address.PhoneNumber) ||
               !string.IsNullOrEmpty(this.Customer.Address.EmailAddress);
    }

    /// <summary>
    /// True if street, city, postal code or country code holds any text, whitespace included.
    /// </summary>
    public bool HasAddressInfo()
    {
        return !string.IsNullOrEmpty(this.Customer.Address.Street)  ||
               !string.IsNullOrEmpty(this.Customer.Address.City) ||
               !string.IsNullOrEmpty(this.Customer.Address.PostalCode) ||
               !string.IsNullOrEmpty(this.Customer.Address.CountryCode);
    }
}
