/*
 * Product variant details for an info page. It includes the product and category ids, the vendors
 * listed with the variant, file panel settings, and whether to load the file dropzone.
 */
using PelveTix.Base.Server.Areas.Admin.Models.ViewModels.FileUpload;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.Vendor;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.ProductVariant;

public class ProductVariantInfoViewModel : CustomFieldModel
{
    public string ProductVariantId { get; set; }
    public string ProductId { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? FriendlyId { get; set; }
    public string? ExternalId { get; set; }
    public string? CategoryId { get; set; }
    public DataEntrySource DataEntrySource { get; set; }
    /// <summary>
    /// Not initialized, so it stays null unless the caller fills it.
    /// </summary>
    public List<VendorGetModel> VendorsWithProductVariant { get; set; }
    public string TenantId { get; set; }
    public FileActionPanelOptionalSettings FileActionPanelOptionalSettings { get; set; }
    public bool LoadFileDropzone { get; set; }
}
