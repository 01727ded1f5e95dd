/*
 * Form model for creating or editing a vendor, with a nested address form, GLN and organization
 * number. Vendors that came from an integration get read-only fields through the base class.
 */
using System.ComponentModel.DataAnnotations;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Catalog;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Vendor;

public class VendorAddOrEditViewModel : SyncableEntityWithCustomFieldsViewModel
{
    public VendorAddOrEditViewModel()
    {
        Errors = new List<string>();
    }

    /// <summary>
    /// Address is created up front so the view and binder can use its fields without a null check.
    /// </summary>
    public AddressAddOrEditViewModel Address { get; set; } = new();
    public ICollection<string> Errors { get; set; }
    public string VendorId { get; set; }
    [Required(ErrorMessage = "Name is required")]
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? FriendlyId { get; set; }
    public string? ExternalId { get; set; }
    public string TenantId { get; set; }
    public DateTime ModifiedUtcDate { get; set; }
    public string? GLN { get; set; }
    public string? OrganizationNumber { get; set; }
    public string? ReturnUrl { get; set; }

    public bool IsEditMode { get; set; }
}
