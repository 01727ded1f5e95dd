/*
 * Form model for creating or editing a customer, with a nested address form and fields for
 * organization number and GLN. The base class supplies read-only rules for data that came from an
 * integration.
 */
using System.ComponentModel.DataAnnotations;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Catalog;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Customer;

public class CustomerAddOrEditViewModel : SyncableEntityWithCustomFieldsViewModel
{
    public CustomerAddOrEditViewModel()
    {
        Errors = new List<string>();
    }
    /// <summary>
    /// Address is created up front so views and binding can read its fields without a null check.
    /// </summary>
    public AddressAddOrEditViewModel Address { get; set; } = new();
    public ICollection<string> Errors { get; set; }
    public string CustomerId { get; set; }
    [Required(ErrorMessage = "Name is required")]
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? FriendlyId { get; set; }
    public string? ExternalId { get; set; }
    public string TenantId { get; set; }
    public DateTime ModifiedUtcDate { get; set; }
    public string? OrganizationNumber { get; set; }
    public string? ReturnUrl { get; set; }
    public bool IsEditMode { get; set; }
    public string? GLN { get; set; }
}
