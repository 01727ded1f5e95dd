/*
 * A product with its variant list and, when one is set, its category, for the overview page.
 */
using PelveTix.PIM.Core.Models.Category;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Models.ProductVariant;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Product;

public class ProductOverviewViewModel
{
    public ProductGetModel Product { get; set; }
    public List<ProductVariantGetModel> ProductVariants { get; set; }
    public CategoryGetModel? Category { get; set; }
}
