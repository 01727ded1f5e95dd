/*
 * Product details for an info page: custom fields, data entry source, tenant, file panel settings,
 * and whether to load the file dropzone.
 */
using PelveTix.Base.Server.Areas.Admin.Models.ViewModels.FileUpload;
using PelveTix.PIM.Core.Data;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Product;

public class ProductInfoViewModel : CustomFieldModel
{
    public string ProductId { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? FriendlyId { get; set; }
    public string? ExternalId { get; set; }
    public DataEntrySource DataEntrySource { get; set; }
    public string TenantId { get; set; }
    public FileActionPanelOptionalSettings FileActionPanelOptionalSettings { get; set; }
    public bool LoadFileDropzone { get; set; }
}
