/*
 * Rebuilds the MAIN menu for PIM. The layer matches only the exact identifier "MAIN" and clears
 * the children already present on the root node. It then adds seven links to list or index actions
 * in the PIM area, each restricted to the PIM admin policy. Its handle CUSTOM_MAIN is shared with
 * the extended main layer, whose order is 12 against this layer's 11.
 */
using Microsoft.AspNetCore.Mvc;
using PelveTix.Shared.Server.Services.Menu;

namespace PelveTix.PIM.Server.Configuration.MenuLayers
{
  public class PIMCore_MainMenuLayer : MenuLayerBase
  {
    public override string LayerHandle => "CUSTOM_MAIN";
    public override double LayerOrder => 11;

    public override bool IsApplicableForMenuIdentifier(string menuIdentifier)
    {
      // An ordinal, case-sensitive match, so "main" or "Main" does not select this layer.
      return menuIdentifier == "MAIN";
    }

    public override void Apply(SubMenu rootNode, IUrlHelper urlHelper)
    {
      // CORE ITEMS

      rootNode.ClearChildren();

      // Each URL is generated from action, controller and the "PIM" area route value, and the
      // Policy call binds the link to the admin policy name.
      rootNode.AddLink("Overview", urlHelper.Action("Index", "Overview", new { area = "PIM" }), null, "fa-search").Policy("PelveTix_PIM_Policy_Admin");
      rootNode.AddLink("Customers", urlHelper.Action("List", "Customer", new { area = "PIM" }), null, "fa-users").Policy("PelveTix_PIM_Policy_Admin");
      rootNode.AddLink("Vendors", urlHelper.Action("List", "Vendor", new { area = "PIM" }), null, "fa-user-o").Policy("PelveTix_PIM_Policy_Admin");
      rootNode.AddLink("Catalogs", urlHelper.Action("List", "Catalog", new { area = "PIM" }), null, "fa-folder-o").Policy("PelveTix_PIM_Policy_Admin");
      rootNode.AddLink("Categories", urlHelper.Action("List", "Category", new { area = "PIM" }), null, "fa-folder-open").Policy("PelveTix_PIM_Policy_Admin");
      rootNode.AddLink("Products", urlHelper.Action("List", "Product", new { area = "PIM" }), null, "fa-money").Policy("PelveTix_PIM_Policy_Admin");
      rootNode.AddLink("Product variants", urlHelper.Action("List", "ProductVariant", new { area = "PIM" }), null, "fa-exchange").Policy("PelveTix_PIM_Policy_Admin");
    }
  }
}
