/*
 * Wraps one category for the view that lists its products.
 */
namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Category;

public class CategoryProductsViewModel
{
    public Core.Models.Category.CategoryGetModel Category { get; set; }
}
