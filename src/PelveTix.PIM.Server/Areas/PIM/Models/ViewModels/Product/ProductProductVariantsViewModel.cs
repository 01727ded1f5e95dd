using PelveTix.PIM.Core.Models.Product;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Product;

/// <summary>
///  View model that's used to display all ProductVariants for a given Product (many to many relationship from Product to ProductVariant)
/// </summary>
public class ProductProductVariantsViewModel
{
    /// <summary>
    /// Has no initializer, so it is null until assigned.
    /// </summary>
    public ProductGetModel Product { get; set; }
}
