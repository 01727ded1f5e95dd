using Microsoft.AspNetCore.Mvc;

namespace PelveTix.PIM.Server.Areas.PIM.ViewComponents;

/// <summary>
/// This ViewComponent displays information about the ConfigurationType Master
/// This ViewComponent is injected to the _Layout.cshtml
/// </summary>
public class SampleConfigDefinitionMasterViewComponent: ViewComponent
{
   public SampleConfigDefinitionMasterViewComponent() { }
   /// <summary>
   /// View() with no name renders this component's Default view, with no model passed.
   /// </summary>
   public IViewComponentResult Invoke()
   {
      return View();
   }
}
