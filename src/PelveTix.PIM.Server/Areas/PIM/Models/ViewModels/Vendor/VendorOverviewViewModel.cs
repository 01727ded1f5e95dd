/*
 * Models for vendor pages: an overview holding the vendor, its product variant list and file panel
 * settings, and a thin wrapper for a vendor product variants view.
 */
using PelveTix.Base.Server.Areas.Admin.Models.ViewModels.FileUpload;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Core.Models.Vendor;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Vendor;

public class VendorOverviewViewModel : CustomFieldModel
{
    public VendorGetModel Vendor { get; set; }
    public string? TenantId { get; set; }
    public List<ProductVariantListModel> VendorProductVariantListModels { get; set; } = new();
    public FileActionPanelOptionalSettings FileActionPanelOptionalSettings { get; set; }
    /// <summary>
    /// True when the phone number or email is non-empty. Vendor and its Address must not be null.
    /// </summary>
    public bool HasContactInfo()
    {
        return !string.IsNullOrEmpty(this.Vendor.Address.PhoneNumber) ||
               !string.IsNullOrEmpty(this.Vendor.Address.EmailAddress);
    }

    /// <summary>
    /// True if street, city, postal code or country code holds any text, whitespace included.
    /// </summary>
    public bool HasAddressInfo()
    {
        return !string.IsNullOrEmpty(this.Vendor.Address.Street)  ||
               !string.IsNullOrEmpty(this.Vendor.Address.City) ||
               !string.IsNullOrEmpty(this.Vendor.Address.PostalCode) ||
               !string.IsNullOrEmpty(this.Vendor.Address.CountryCode);
    }

}

public class VendorProductVariantsViewModel
{
    public VendorGetModel Vendor { get; set; }
}
