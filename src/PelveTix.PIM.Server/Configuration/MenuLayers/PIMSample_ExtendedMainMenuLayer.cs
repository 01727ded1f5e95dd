/*
 * Adds one external link to the MAIN menu under the same CUSTOM_MAIN handle as the core layer,
 * with order 12. The link carries a custom access check that passes only when the server's current
 * date falls on a Monday.
 */
using System;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using PelveTix.Shared.Server.Services.Menu;

namespace PelveTix.PIM.Server.Configuration.MenuLayers
{
  public class PIMSample_ExtendedMainMenuLayer : MenuLayerBase
  {
    public override string LayerHandle => "CUSTOM_MAIN";
    public override double LayerOrder => 12;

    public override bool IsApplicableForMenuIdentifier(string menuIdentifier)
    {
      return menuIdentifier == "MAIN";
    }

    public override void Apply(SubMenu rootNode, IUrlHelper urlHelper)
    {
      rootNode.AddLink("Måndag!",
          "https://www.company.example",
          null, "fa-circle-o").RequireCustomAccessCheck(CustomAccessCheckShowOnMondays);
    }

    public static bool CustomAccessCheckShowOnMondays(ClaimsPrincipal user, HttpContext httpContext, IServiceProvider serviceProvider)
    {
      // Uses the server's local date; the user, HTTP context and service provider arguments are
      // not consulted.
      if (DateTime.Today.DayOfWeek == DayOfWeek.Monday) return true;
      return false;
    }
  }
}
