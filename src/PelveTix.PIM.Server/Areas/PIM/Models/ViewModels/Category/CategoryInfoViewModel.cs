/*
 * Category details for an info page, with custom fields, data entry source and file panel
 * settings.
 */
using PelveTix.Base.Server.Areas.Admin.Models.ViewModels.FileUpload;
using PelveTix.PIM.Core.Data;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Category;

public class CategoryInfoViewModel: CustomFieldModel
{
    public string CategoryId { get; set; }
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? FriendlyId { get; set; }
    public string? ExternalId { get; set; }
    public DataEntrySource DataEntrySource { get; set; }
    public string TenantId { get; set; }
    public FileActionPanelOptionalSettings FileActionPanelOptionalSettings { get; set; }
    /// <summary>
    /// The setter is internal, so only code in this assembly sets it; otherwise it stays false.
    /// </summary>
    public bool LoadFileDropzone { get; internal set; }
}
