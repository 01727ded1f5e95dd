/*
 * Save model for a product that takes a list of category ids. Name and TenantId are optional here,
 * and the modification date comes both parsed and as raw text.
 */
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Product;

public class ProductSaveModel : CustomFieldModel
{
    public ProductSaveModel()
    {
        Errors = new List<string>();
    }
    public bool IsNew { get; set; }
    /// <summary>
    /// Starts empty, so a product with no categories gives an empty list, not null.
    /// </summary>
    public List<string> CategoryIds { get; set; } = new();
    public ICollection<string> Errors { get; set; }
    public string ProductId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? FriendlyId { get; set; }
    public string? ExternalId { get; set; }
    public string? TenantId { get; set; }
    public DateTime ModifiedUtcDate { get; set; }
    public string ModifiedUtcDateRawString { get; set; }
}
