/*
 * Serves the admin screens for one tenant's vendors and for the product variants linked to them.
 * Reads and the add/edit save go through VendorWebAppService, and deletes and unlinking go through
 * IVendorService. On failure, a post stores the errors in ViewData or on the model and renders the
 * page again in the same request, calling List or ProductVariants directly, so the errors are
 * shown without a redirect. Add and Edit posts both end in SaveAsync. It checks only the address,
 * saves, and then redirects or shows the AddOrEdit view again.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelveTix.Base.Server;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Services.Vendor;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Vendor;
using PelveTix.PIM.Server.Areas.PIM.WebAppServices;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Server.Areas.PIM.Controllers;

[Area("PIM")]
[Authorize(Policy = PIMCoreAppConfigDefinition.AdminPolicy)]
[AutoValidateAntiforgeryToken]
public class VendorController : Controller
{
    private readonly VendorWebAppService _vendorWebAppService;
    private readonly IVendorService _vendorService;

    public VendorController(VendorWebAppService vendorWebAppService, IVendorService vendorService)
    {
        _vendorWebAppService = vendorWebAppService;
        _vendorService = vendorService;
    }

    /// <summary>
    /// The tenant comes from the signed-in user's claim. A missing claim throws here, so no vendor
    /// call ever runs without a tenant.
    /// </summary>
    private string TenantId => User.FindFirst(BaseStartup.TenantClaimType)!.Value;

    public IActionResult List(string? searchQuery)
    {
        ViewData["Vendors"] = _vendorWebAppService.GetList(TenantId, searchQuery);
        // The view is named explicitly because Delete also calls List after a failure. With the
        // default name, MVC would look for a "Delete" view instead.
        return View("List", new VendorListViewModel { SearchQuery = searchQuery ?? "" });
    }

    public IActionResult Overview(string id)
    {
        var vendor = _vendorWebAppService.GetVendor(TenantId, id);
        return vendor == null ? NotFound() : View(new VendorOverviewViewModel
        {
            Vendor = vendor,
            TenantId = TenantId,
            VendorProductVariantListModels = _vendorWebAppService.GetProductVariants(TenantId, id)
        });
    }

    public IActionResult Add(string? returnUrl)
    {
        return View("AddOrEdit", new VendorAddOrEditViewModel { ReturnUrl = returnUrl });
    }

    [HttpPost]
    public Task<IActionResult> Add(VendorAddOrEditViewModel model)
    {
        // The mode comes from the action that was hit, never from the posted form.
        model.IsEditMode = false;
        return SaveAsync(model);
    }

    public IActionResult Edit(string id, string? returnUrl)
    {
        var model = _vendorWebAppService.GetEditViewModel(TenantId, id);
        if (model == null)
        {
            return NotFound();
        }
        // The return URL is kept on the model so the later save can send the user back where they
        // came from.
        model.ReturnUrl = returnUrl;
        return View("AddOrEdit", model);
    }

    [HttpPost]
    public Task<IActionResult> Edit(VendorAddOrEditViewModel model)
    {
        model.IsEditMode = true;
        return SaveAsync(model);
    }

    [HttpPost]
    public async Task<IActionResult> Delete(string id)
    {
        var response = await _vendorService.DeleteAsync(id, TenantId);
        if (!response.IsSuccess)
        {
            // The errors go into ViewData and the list is rendered in this same request. A
            // redirect would lose them.
            ViewData["Errors"] = response.Errors;
            return List(null);
        }
        return RedirectToAction(nameof(List));
    }

    public IActionResult ProductVariants(string id)
    {
        var vendor = _vendorWebAppService.GetVendor(TenantId, id);
        if (vendor == null)
        {
            return NotFound();
        }
        ViewData["ProductVariants"] = _vendorWebAppService.GetProductVariants(TenantId, id);
        ViewData["ProductVariantsToLink"] = _vendorWebAppService.GetProductVariantsToLink(TenantId, id);
        return View("ProductVariants", new VendorProductVariantsViewModel { Vendor = vendor });
    }

    [HttpPost]
    public IActionResult AddProductVariants(BatchAddRequest request)
    {
        // The ids of the variants to link come from the posted batch request, and EntityId is the
        // vendor.
        var response = _vendorWebAppService.AddProductVariants(request.Ids, request.EntityId, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            // If the vendor no longer exists, this rendering returns NotFound, not the page with
            // the errors.
            return ProductVariants(request.EntityId);
        }
        return RedirectToAction(nameof(ProductVariants), new { id = request.EntityId });
    }

    [HttpPost]
    public async Task<IActionResult> DeleteProductVariant(string id, string productVariantId)
    {
        var response = await _vendorService.DeleteProductVariantAsync(id, productVariantId, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            // The errors are shown the same way as in AddProductVariants, on the vendor's variant
            // page rendered again.
            return ProductVariants(id);
        }
        return RedirectToAction(nameof(ProductVariants), new { id });
    }

    private async Task<IActionResult> SaveAsync(VendorAddOrEditViewModel model)
    {
        // As for customers: of the model's own checks only the address formats are shown.
        ModelState.Clear();
        // Clearing ModelState drops every binding and validation error from the whole form.
        // TryValidateModel then checks only Address, under the "Address" prefix. If the address
        // fails, the service is never called, and its messages are flattened into a ServerResponse
        // so both paths produce errors the same way.
        var response = TryValidateModel(model.Address, nameof(model.Address))
            ? await _vendorWebAppService.SaveAsync(model, TenantId)
            : new ServerResponse { Errors = ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage).ToList() };
        if (response.IsSuccess)
        {
            // An add returns the new id in EntityId. When it is null, the posted VendorId is used
            // for the redirect to Overview.
            return Url.IsLocalUrl(model.ReturnUrl) ? Redirect(model.ReturnUrl) : RedirectToAction(nameof(Overview), new { id = response.EntityId ?? model.VendorId });
        }
        model.Errors = response.Errors;
        // The reload link is built from the posted VendorId and ReturnUrl. The lowercase
        // "returnurl" key still binds to the returnUrl parameter, because model binding ignores
        // case.
        ViewData["ReloadUrl"] = Url.Action(nameof(Edit), new { id = model.VendorId, returnurl = model.ReturnUrl });
        return View("AddOrEdit", model);
    }
}
