/*
 * Form model for creating or editing a product. It carries the current category id, an optional
 * new category id and the loaded category, plus the IsNew and IsEditMode flags.
 */
using System.ComponentModel.DataAnnotations;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Product;

public class ProductAddOrEditViewModel : SyncableEntityWithCustomFieldsViewModel 
{
    /// <summary>
    /// Errors starts empty so validation messages can be added without a null check.
    /// </summary>
    public ProductAddOrEditViewModel()
    {
        Errors = new List<string>();
    }
    public ICollection<string> Errors { get; set; }
    public bool IsNew { get; set; }
    public string ProductId { get; set; }
    [Required(ErrorMessage = "Name is required")]
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? FriendlyId { get; set; }
    public string? ExternalId { get; set; }
    public string TenantId { get; set; }
    public DateTime ModifiedUtcDate { get; set; }
    public string? CategoryId { get; set; }
    public string? NewCategoryId { get; set; }
    public Core.Models.Category.CategoryGetModel? Category { get; set; }
    public string? ReturnUrl { get; set; }
    public bool IsEditMode { get; set; }
}
