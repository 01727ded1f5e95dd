/*
 * Serves the admin screens for one tenant's product variants, taking the tenant from the signed-in
 * user's claim on every call. GET actions build their view models through
 * ProductVariantWebAppService. Add and Edit posts save through the same service and then pass the
 * response to Saved, which either shows the form again with the errors or redirects. Every form
 * view goes through Form, so the product dropdown from ProductGetService is always filled, whether
 * the form is new, loaded for edit or sent back after a failed save.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelveTix.Base.Server;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.ProductVariant;
using PelveTix.PIM.Server.Areas.PIM.WebAppServices;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Server.Areas.PIM.Controllers
{
    /// <summary>
    /// The signed-in tenant's product variants: list, add, edit, overview and delete.
    /// </summary>
    [Area("PIM")]
    [Authorize(Policy = PIMCoreAppConfigDefinition.AdminPolicy)]
    [AutoValidateAntiforgeryToken]
    public class ProductVariantController : Controller
    {
        private readonly ProductVariantWebAppService _productVariantWebAppService;
        private readonly ProductGetService _productGetService;

        public ProductVariantController(ProductVariantWebAppService productVariantWebAppService, ProductGetService productGetService)
        {
            _productVariantWebAppService = productVariantWebAppService;
            _productGetService = productGetService;
        }

        /// <summary>
        /// Every action reads the tenant from here, so all reads and writes are limited to that
        /// tenant. If the claim is missing, FindFirst returns null and the Value access throws
        /// instead of continuing without a tenant.
        /// </summary>
        private string TenantId => User.FindFirst(BaseStartup.TenantClaimType)!.Value;

        public IActionResult List(string? searchQuery)
        {
            ViewData["ProductVariants"] = _productVariantWebAppService.GetList(TenantId, searchQuery);
            return View(new ProductVariantListViewModel { SearchQuery = searchQuery ?? "" });
        }

        /// <summary>A product id preselects the product, as the product overview links here.</summary>
        public IActionResult Add(string? productId, string? returnUrl)
        {
            return Form(_productVariantWebAppService.NewViewModel(productId, returnUrl));
        }

        [HttpPost]
        public async Task<IActionResult> Add(ProductVariantAddOrEditViewModel model)
        {
            return Saved(model, await _productVariantWebAppService.AddAsync(model, TenantId));
        }

        public IActionResult Edit(string id, string? returnUrl)
        {
            var model = _productVariantWebAppService.GetEditViewModel(TenantId, id, returnUrl);
            return model == null ? NotFound() : Form(model);
        }

        [HttpPost]
        public async Task<IActionResult> Edit(ProductVariantAddOrEditViewModel model)
        {
            // Edit mode is set by the action and not taken from the post, so the model is in edit
            // mode whatever the form sent.
            model.IsEditMode = true;
            return Saved(model, await _productVariantWebAppService.UpdateAsync(model, TenantId));
        }

        public IActionResult Overview(string id)
        {
            var model = _productVariantWebAppService.GetOverviewViewModel(TenantId, id);
            if (model == null)
            {
                return NotFound();
            }

            // The info model is a second lookup by the same id and goes to the view through
            // ViewData, next to the overview model.
            ViewData["Info"] = _productVariantWebAppService.GetInfoViewModel(TenantId, id);
            return View(model);
        }

        [HttpPost]
        public async Task<IActionResult> Delete(string id)
        {
            var response = await _productVariantWebAppService.DeleteAsync(id, TenantId);
            // A failed delete becomes a 404 whatever its errors were, and the errors are not
            // shown.
            return response.IsSuccess ? RedirectToAction("List") : NotFound();
        }

        private IActionResult Saved(ProductVariantAddOrEditViewModel model, ServerResponse response)
        {
            // On failure the posted model goes back to the view with the service's errors, and
            // Form fills the product list again so the dropdown is not empty.
            if (!response.IsSuccess)
            {
                model.Errors = response.Errors;
                return Form(model);
            }

            // Only a local return URL is followed. A null, empty or off-site value falls back to
            // the Overview of the saved variant, using the EntityId from the response.
            return Url.IsLocalUrl(model.ReturnUrl) ? Redirect(model.ReturnUrl) : RedirectToAction("Overview", new { id = response.EntityId });
        }

        /// <summary>The add or edit form, with the tenant's live products to choose from.</summary>
        private IActionResult Form(ProductVariantAddOrEditViewModel model)
        {
            // NewProductId picks the selected option, so a failed post shows the product that was
            // posted.
            ViewData["Products"] = _productGetService.GetProductSelectList(TenantId, model.NewProductId);
            return View(model);
        }
    }
}
