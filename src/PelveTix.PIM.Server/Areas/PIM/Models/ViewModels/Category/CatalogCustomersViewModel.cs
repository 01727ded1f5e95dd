/*
 * Wraps a single catalog for the catalog customers view.
 */
using PelveTix.PIM.Core.Models.Catalog;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Category;

public class CatalogCustomersViewModel
{
    public CatalogGetModel Catalog { get; set; }
}
