/*
 * Pairs a catalog with the URL to return to from its product variants view.
 */
using PelveTix.PIM.Core.Models.Catalog;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Catalog;

public class CatalogProductVariantsViewModel
{
    public CatalogGetModel Catalog { get; set; }
    public string ReturnUrl { get; set; }
}
