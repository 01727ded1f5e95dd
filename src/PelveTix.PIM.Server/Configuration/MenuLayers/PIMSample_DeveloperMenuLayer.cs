/*
 * Registers a layer for the DEVELOPER menu under handle CUSTOM_DEVELOPER with order 10. Its Apply
 * leaves the root node untouched, so it adds no items.
 */
using Microsoft.AspNetCore.Mvc;
using PelveTix.Shared.Server.Services.Menu;

namespace PelveTix.PIM.Server.Configuration.MenuLayers
{
  public class PIMSample_DeveloperMenuLayer : MenuLayerBase
  {
    public override string LayerHandle => "CUSTOM_DEVELOPER";
    public override double LayerOrder => 10;

    public override bool IsApplicableForMenuIdentifier(string menuIdentifier)
    {
      return menuIdentifier == "DEVELOPER";
    }

    public override void Apply(SubMenu rootNode, IUrlHelper urlHelper)
    {
    }
  }
}
