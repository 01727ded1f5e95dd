/*
 * Form model for creating or editing a product variant. It carries the current product id, an
 * optional new product id and the loaded product, and its read-only rules come from the base
 * class.
 */
using System.ComponentModel.DataAnnotations;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.ProductVariant;

public class ProductVariantAddOrEditViewModel : SyncableEntityWithCustomFieldsViewModel
{
    /// <summary>
    /// Errors starts empty so messages can be added without a null check.
    /// </summary>
    public ProductVariantAddOrEditViewModel()
    {
        Errors = new List<string>();
    }
    public ICollection<string> Errors { get; set; }
    public string ProductVariantId { get; set; }
    [Required(ErrorMessage = "Name is required")]
    public string Name { get; set; }
    public string? Description { get; set; }
    public string? FriendlyId { get; set; }
    public string? ExternalId { get; set; }
    public string? TenantId { get; set; }
    public DateTime ModifiedUtcDate { get; set; }
    public string? ProductId { get; set; }
    public Core.Models.Product.ProductGetModel? Product { get; set; }
    public string? NewProductId { get; set; }
    public string? ReturnUrl { get; set; }
    public bool IsEditMode { get; set; }
}
