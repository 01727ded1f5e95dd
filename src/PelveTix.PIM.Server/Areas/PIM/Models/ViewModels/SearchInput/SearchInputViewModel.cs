/*
 * Options for a search input; the clear button shows unless it is turned off.
 */
namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.SearchInput;

public class SearchInputViewModel
{
    public bool DisplayClearButton { get; set; } = true;
}
