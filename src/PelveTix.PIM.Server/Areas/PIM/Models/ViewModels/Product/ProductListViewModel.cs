/*
 * Search text and catalog dropdown options for the product list, both non-null by default.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Product;

public class ProductListViewModel
{
    public string SearchQuery { get; set; } = "";
    public IEnumerable<SelectListItem> CatalogSelectList { get; set; } = new List<SelectListItem>();
}
