/*
 * Form model linking a category to an optional product, with custom fields. Errors starts empty so
 * messages can be added directly.
 */
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.CategoryProducts;

public class CategoryAddModel : CustomFieldModel
{
    public CategoryAddModel()
    {
        Errors = new List<string>();
    }
    public ICollection<string> Errors { get; set; }
    public string CategoryId { get; set; }
    public string? ProductId { get; set; }
}
