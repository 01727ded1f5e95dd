/*
 * Admin pages for the signed-in tenant's categories and the products placed in them. Category data
 * and deletion go through CategoryWebAppService and ICategoryService, while product links are
 * added and removed through CategoryProductWebAppService. Each POST redirects on success. On
 * failure it stores the errors in ViewData and either redraws the form or calls the GET action
 * directly, so the same page returns with them.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelveTix.Base.Server;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Services.Category;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Category;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.CategoryProducts;
using PelveTix.PIM.Server.Areas.PIM.WebAppServices;

namespace PelveTix.PIM.Server.Areas.PIM.Controllers;

[Area("PIM")]
[Authorize(Policy = PIMCoreAppConfigDefinition.AdminPolicy)]
[AutoValidateAntiforgeryToken]
public class CategoryController : Controller
{
    private readonly CategoryWebAppService _categoryWebAppService;
    private readonly CategoryProductWebAppService _categoryProductWebAppService;
    private readonly ICategoryService _categoryService;

    public CategoryController(CategoryWebAppService categoryWebAppService, CategoryProductWebAppService categoryProductWebAppService, ICategoryService categoryService)
    {
        _categoryWebAppService = categoryWebAppService;
        _categoryProductWebAppService = categoryProductWebAppService;
        _categoryService = categoryService;
    }

    /// <summary>
    /// Throws when the user has no tenant claim, since FindFirst then returns null.
    /// </summary>
    private string TenantId => User.FindFirst(BaseStartup.TenantClaimType)!.Value;

    public IActionResult List(string? searchQuery)
    {
        ViewData["Categories"] = _categoryWebAppService.GetList(TenantId, searchQuery);
        // The explicit view name lets Delete reuse this method.
        return View("List", new CategoryListViewModel { SearchQuery = searchQuery ?? "" });
    }

    /// <summary>
    /// The category picker of the product form posts here as JSON, without an antiforgery token.
    /// </summary>
    [HttpPost]
    [IgnoreAntiforgeryToken]
    public IActionResult SearchMinified(string? searchQuery)
    {
        // Only three lower-case fields per category are sent: id, displayId (the FriendlyId) and
        // name.
        return Json(_categoryWebAppService.GetList(TenantId, searchQuery)
            .Select(x => new { id = x.CategoryId, displayId = x.FriendlyId, name = x.Name }));
    }

    public IActionResult Overview(string id)
    {
        var model = _categoryWebAppService.GetOverviewViewModel(TenantId, id);
        if (model == null)
        {
            return NotFound();
        }
        // The info data travels beside the model in ViewData and is fetched only once the category
        // is known to exist.
        ViewData["Info"] = _categoryWebAppService.GetInfoViewModel(TenantId, id);
        return View(model);
    }

    public IActionResult Add(string? returnUrl)
    {
        return View("AddOrEdit", new CategoryAddOrEditViewModel { ReturnUrl = returnUrl });
    }

    [HttpPost]
    public Task<IActionResult> Add(CategoryAddOrEditViewModel model)
    {
        // Overwrites any posted value, so the form cannot pick the mode.
        model.IsEditMode = false;
        return SaveAsync(model);
    }

    public IActionResult Edit(string id, string? returnUrl)
    {
        var model = _categoryWebAppService.GetEditViewModel(TenantId, id);
        if (model == null)
        {
            return NotFound();
        }
        model.ReturnUrl = returnUrl;
        return View("AddOrEdit", model);
    }

    [HttpPost]
    public Task<IActionResult> Edit(CategoryAddOrEditViewModel model)
    {
        model.IsEditMode = true;
        return SaveAsync(model);
    }

    [HttpPost]
    public async Task<IActionResult> Delete(string id)
    {
        var response = await _categoryService.DeleteAsync(id, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            return List(null);
        }
        return RedirectToAction(nameof(List));
    }

    public IActionResult Products(string id)
    {
        var model = _categoryWebAppService.GetProductsViewModel(TenantId, id);
        if (model == null)
        {
            return NotFound();
        }
        ViewData["Products"] = _categoryWebAppService.GetProducts(TenantId, id);
        // Named explicitly because DeleteProduct falls back to this method.
        return View("Products", model);
    }

    public IActionResult AddProducts(string id, string? returnUrl)
    {
        CategoryProductViewModel model;
        try
        {
            // Unlike the other GET actions, which test for null, this one answers 404 when
            // building the view model throws a NullReferenceException.
            model = _categoryProductWebAppService.GetViewModel(TenantId, id);
        }
        catch (NullReferenceException)
        {
            return NotFound();
        }
        model.ReturnUrl = returnUrl;
        ViewData["ProductsToAdd"] = _categoryProductWebAppService.GetProductsToAdd(TenantId, id);
        return View("AddProducts", model);
    }

    [HttpPost]
    public IActionResult AddProducts(BatchAddRequest request, string? returnUrl)
    {
        var response = _categoryProductWebAppService.AddProducts(request.Ids, request.EntityId, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            // Calls the GET overload above with the category id, so the list of products to add is
            // loaded again beside the errors.
            return AddProducts(request.EntityId, returnUrl);
        }
        // On success the returnUrl is not used; the user always goes to the category's product
        // list.
        return RedirectToAction(nameof(Products), new { id = request.EntityId });
    }

    /// <summary>Takes one product out of the category; a link of the ERP sync is refused.</summary>
    [HttpPost]
    public IActionResult DeleteProduct(string id, string productId)
    {
        // The product id comes first and the category id second.
        var response = _categoryProductWebAppService.DeleteConnection(productId, id, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            return Products(id);
        }
        return RedirectToAction(nameof(Products), new { id });
    }

    private async Task<IActionResult> SaveAsync(CategoryAddOrEditViewModel model)
    {
        var response = await _categoryWebAppService.SaveAsync(model, TenantId);
        if (response.IsSuccess)
        {
            // Only a local returnUrl is followed. Otherwise the redirect goes to Overview of the
            // service's new id or, when it gives none, of the posted CategoryId.
            return Url.IsLocalUrl(model.ReturnUrl) ? Redirect(model.ReturnUrl) : RedirectToAction(nameof(Overview), new { id = response.EntityId ?? model.CategoryId });
        }
        model.Errors = response.Errors;
        // No select lists are refilled here, since the category form, as the GET Add shows, is
        // built without them.
        ViewData["ReloadUrl"] = Url.Action(nameof(Edit), new { id = model.CategoryId, returnurl = model.ReturnUrl });
        return View("AddOrEdit", model);
    }
}
