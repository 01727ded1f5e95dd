/*
 * Ids for a variant overview: the variant id and optional product and category ids.
 */
namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.ProductVariant;

public class ProductVariantOverviewViewModel
{
    public string ProductVariantId { get; set; }
    public string? ProductId { get; set; }
    public string? CategoryId { get; set; }
}
