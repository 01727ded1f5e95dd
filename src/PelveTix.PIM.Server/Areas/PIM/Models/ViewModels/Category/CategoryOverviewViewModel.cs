/*
 * A category's id, friendly id and name, together with the products to list under it.
 */
using PelveTix.PIM.Core.Models.Product;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Category;

public class CategoryOverviewViewModel {
    public List<ProductGetModel> Products { get; set; }
    public string CategoryId { get; set; }
    public string? FriendlyId { get; set; }
    public string Name { get; set; }
}
