using Microsoft.AspNetCore.Mvc;

namespace PelveTix.PIM.Server.Areas.PIM.ViewComponents;

/// <summary>
/// This ViewComponent displays information about the current user in navigation bar on the top right corner.
/// This ViewComponent is injected to the _Layout.cshtml
/// </summary>
public class SampleUserClaimsViewComponent: ViewComponent
{
   public SampleUserClaimsViewComponent()
   {
   }

   /// <summary>
   /// No model is passed, so the Default view must read the current user's claims itself.
   /// </summary>
   public IViewComponentResult Invoke()
   {
      return View();
   }
}
