using Microsoft.AspNetCore.Mvc;

namespace PelveTix.PIM.Server.Areas.PIM.ViewComponents;

/// <summary>
/// This is a sample ViewComponent of injecting a view component into the navigation menu dynamically
/// This ViewComponent is injected to the menu in _Layout.cshtml
/// </summary>
public class SampleCustomMenuPluginViewComponent : ViewComponent
{
    /// <summary>
    /// A path starting with a slash is used exactly as given, with no folder search, so moving the
    /// file breaks rendering.
    /// </summary>
    public IViewComponentResult Invoke()
    {
        // If you want to use a custom view component, place the view in a folder under the Areas folder
        return View("/Areas/Custom/Views/Shared/Components/SampleCustomMenuPlugin/Default.cshtml");
    }
}
