/*
 * Search text for the vendor list, empty by default rather than null.
 */
namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Vendor;

public class VendorListViewModel
{
    public string SearchQuery { get; set; } = "";
}
