/*
 * Groups a catalog with lists of customers and product variants for one overview page.
 */
using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.PIM.Core.Models.ProductVariant;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Customer;

public class CatalogOverviewViewModel
{
    public CatalogGetModel Catalog { get; set; }
    public List<CustomerGetModel> Customers { get; set; }
    public List<ProductVariantGetModel> ProductVariants { get; set; }
}
