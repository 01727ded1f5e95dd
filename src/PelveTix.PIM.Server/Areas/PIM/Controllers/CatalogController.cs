/*
 * Admin pages for the signed-in tenant's catalogs, covering list, add, edit, delete and the links
 * to customers and product variants. Reads and saves go through CatalogWebAppService and deletions
 * through ICatalogService, each given the tenant from the user's claim. Deletes and link changes
 * redirect on success. On failure they put the errors in ViewData and call the matching GET action
 * directly in the same request, so the page is drawn again with the errors.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelveTix.Base.Server;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Services.Catalog;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Catalog;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Category;
using PelveTix.PIM.Server.Areas.PIM.WebAppServices;

namespace PelveTix.PIM.Server.Areas.PIM.Controllers;

[Area("PIM")]
[Authorize(Policy = PIMCoreAppConfigDefinition.AdminPolicy)]
[AutoValidateAntiforgeryToken]
public class CatalogController : Controller
{
    private readonly CatalogWebAppService _catalogWebAppService;
    private readonly ICatalogService _catalogService;

    public CatalogController(CatalogWebAppService catalogWebAppService, ICatalogService catalogService)
    {
        _catalogWebAppService = catalogWebAppService;
        _catalogService = catalogService;
    }

    /// <summary>
    /// FindFirst returns null when the claim is absent, so the null-forgiving access then throws
    /// instead of yielding an empty tenant.
    /// </summary>
    private string TenantId => User.FindFirst(BaseStartup.TenantClaimType)!.Value;

    public IActionResult List(string? searchQuery)
    {
        ViewData["Catalogs"] = _catalogWebAppService.GetList(TenantId, searchQuery);
        // The view name is spelled out because Delete calls this method on failure, where the
        // default name would be Delete's.
        return View("List", new CatalogListViewModel { SearchQuery = searchQuery ?? "" });
    }

    public IActionResult Overview(string id)
    {
        var model = _catalogWebAppService.GetOverviewViewModel(TenantId, id);
        return model == null ? NotFound() : View(model);
    }

    public IActionResult Add(string? returnUrl)
    {
        var model = new CatalogAddOrEditViewModel { ReturnUrl = returnUrl };
        _catalogWebAppService.FillTemplateSelectLists(model, TenantId);
        return View("AddOrEdit", model);
    }

    [HttpPost]
    public Task<IActionResult> Add(CatalogAddOrEditViewModel model)
    {
        // Overwrites any posted value, so the form itself cannot choose between add and edit.
        model.IsEditMode = false;
        return SaveAsync(model);
    }

    public IActionResult Edit(string id, string? returnUrl)
    {
        var model = _catalogWebAppService.GetEditViewModel(TenantId, id);
        if (model == null)
        {
            return NotFound();
        }
        model.ReturnUrl = returnUrl;
        return View("AddOrEdit", model);
    }

    [HttpPost]
    public Task<IActionResult> Edit(CatalogAddOrEditViewModel model)
    {
        model.IsEditMode = true;
        return SaveAsync(model);
    }

    [HttpPost]
    public async Task<IActionResult> Delete(string id)
    {
        var response = await _catalogService.DeleteAsync(id, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            return List(null);
        }
        return RedirectToAction(nameof(List));
    }

    public IActionResult Customers(string id)
    {
        var catalog = _catalogWebAppService.GetCatalog(TenantId, id);
        if (catalog == null)
        {
            return NotFound();
        }
        ViewData["Customers"] = _catalogWebAppService.GetCustomers(TenantId, id);
        ViewData["CustomersToLink"] = _catalogWebAppService.GetCustomersToLink(TenantId, id);
        // Named explicitly for the same reason as List: AddCustomers and DeleteCustomer fall back
        // to this action.
        return View("Customers", new CatalogCustomersViewModel { Catalog = catalog });
    }

    [HttpPost]
    public IActionResult AddCustomers(BatchAddRequest request)
    {
        var response = _catalogWebAppService.AddCustomers(request.Ids, request.EntityId, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            return Customers(request.EntityId);
        }
        return RedirectToAction(nameof(Customers), new { id = request.EntityId });
    }

    [HttpPost]
    public async Task<IActionResult> DeleteCustomer(string id, string customerId)
    {
        // The customer id goes first and the catalog id second.
        var response = await _catalogService.DeleteCustomerAsync(customerId, id, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            return Customers(id);
        }
        return RedirectToAction(nameof(Customers), new { id });
    }

    public IActionResult ProductVariants(string id, string? returnUrl)
    {
        var catalog = _catalogWebAppService.GetCatalog(TenantId, id);
        if (catalog == null)
        {
            return NotFound();
        }
        ViewData["ProductVariantsToLink"] = _catalogWebAppService.GetProductVariantsToLink(TenantId, id);
        return View("ProductVariants", new CatalogProductVariantsViewModel { Catalog = catalog, ReturnUrl = returnUrl });
    }

    [HttpPost]
    public IActionResult AddProductVariants(BatchAddRequest request, string? returnUrl)
    {
        var response = _catalogWebAppService.AddProductVariants(request.Ids, request.EntityId, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            return ProductVariants(request.EntityId, returnUrl);
        }
        // returnUrl is carried into the redirect so it is not lost between the two requests.
        return RedirectToAction(nameof(ProductVariants), new { id = request.EntityId, returnUrl });
    }

    [HttpPost]
    public async Task<IActionResult> DeleteProductVariant(string id, string productVariantId, string? returnUrl)
    {
        // Passes the variant id to DeleteProductAsync, with the catalog id after it.
        var response = await _catalogService.DeleteProductAsync(productVariantId, id, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            return ProductVariants(id, returnUrl);
        }
        return RedirectToAction(nameof(ProductVariants), new { id, returnUrl });
    }

    private async Task<IActionResult> SaveAsync(CatalogAddOrEditViewModel model)
    {
        var response = await _catalogWebAppService.SaveAsync(model, TenantId);
        if (response.IsSuccess)
        {
            // Only a local returnUrl is followed. Otherwise the user lands on Overview of the id
            // the service returned, falling back to the posted CatalogId when it returned none.
            // For example, an add that yields "K9" goes to Overview/K9, and an edit without an
            // EntityId goes to the catalog being edited.
            return Url.IsLocalUrl(model.ReturnUrl) ? Redirect(model.ReturnUrl) : RedirectToAction(nameof(Overview), new { id = response.EntityId ?? model.CatalogId });
        }
        model.Errors = response.Errors;
        // The select lists are filled again because the redrawn form needs them just as the GET
        // Add does.
        _catalogWebAppService.FillTemplateSelectLists(model, TenantId);
        // Link the view can use to reload the form from the stored catalog, keeping the returnUrl.
        ViewData["ReloadUrl"] = Url.Action(nameof(Edit), new { id = model.CatalogId, returnurl = model.ReturnUrl });
        return View("AddOrEdit", model);
    }
}
