/*
 * Category id and name, plus the URL to return to afterwards.
 */
namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.CategoryProducts;

public class CategoryProductViewModel
{
    public string CategoryId { get; set; }
    public string CategoryName { get; set; }
    public string ReturnUrl { get; set; }
}
