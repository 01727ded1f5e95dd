/*
 * Form model for creating or editing a catalog. It holds the entity fields, three optional export
 * template choices, each paired with its own dropdown options, and flags for edit mode and return
 * navigation. Only Name has a Required rule, and messages gathered outside model validation go
 * into Errors.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Catalog;

public class CatalogAddOrEditViewModel : CustomFieldModel
{
    /// <summary>
    /// Errors starts as an empty list so callers can add messages without checking for null.
    /// </summary>
    public CatalogAddOrEditViewModel()
    {
        Errors = new List<string>();
    }
    public ICollection<string> Errors { get; set; }
    public string CatalogId { get; set; }
    [Required(ErrorMessage = "Name is required")]
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? FriendlyId { get; set; }
    public string? ExternalId { get; set; }
    public string? CategoryExportTemplateId { get; set; }
    public string? ProductExportTemplateId { get; set; }
    public string? ProductVariantExportTemplateId { get; set; }
    public List<SelectListItem>? CategoryExportTemplateSelectListItems { get; set; }
    public List<SelectListItem>? ProductExportTemplateSelectListItems { get; set; }
    public List<SelectListItem>? ProductVariantExportTemplateSelectListItems { get; set; }
    public string TenantId { get; set; }
    public DateTime ModifiedUtcDate { get; set; }
    public Core.Data.DataEntrySource DataEntrySource { get; set; }
    public string? ReturnUrl { get; set; }
    public bool IsEditMode { get; set; }
}
