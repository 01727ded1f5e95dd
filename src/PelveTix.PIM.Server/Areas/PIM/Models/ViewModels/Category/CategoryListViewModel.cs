/*
 * Search text for the category list, empty by default rather than null.
 */
namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Category;

public class CategoryListViewModel
{
    public string SearchQuery { get; set; } = "";
}
