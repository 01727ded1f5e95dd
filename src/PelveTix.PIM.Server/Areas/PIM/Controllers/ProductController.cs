/*
 * Each action reads the tenant from the user's claim and passes it to ProductGetService for reads,
 * ProductWebAppService for writes and ProductImportService for the Excel upload. Failed add and
 * edit posts redraw the same form with the errors and a reloaded category, while deletes and
 * variant removals redirect. An unreadable workbook becomes a one-error result instead of an
 * exception.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelveTix.Base.Server;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Models;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Services;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Product;
using PelveTix.PIM.Server.Areas.PIM.WebAppServices;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Server.Areas.PIM.Controllers
{
    /// <summary>
    /// The signed-in tenant's products: list, add, edit, overview, variants, delete and the Excel
    /// import.
    /// </summary>
    [Area("PIM")]
    [Authorize(Policy = PIMCoreAppConfigDefinition.AdminPolicy)]
    [AutoValidateAntiforgeryToken]
    public class ProductController : Controller
    {
        private readonly ProductGetService _productGetService;
        private readonly ProductWebAppService _productWebAppService;
        private readonly ProductImportService _productImportService;

        public ProductController(ProductGetService productGetService, ProductWebAppService productWebAppService, ProductImportService productImportService)
        {
            _productGetService = productGetService;
            _productWebAppService = productWebAppService;
            _productImportService = productImportService;
        }

        /// <summary>
        /// Throws when the tenant claim is missing, since FindFirst then returns null.
        /// </summary>
        private string TenantId => User.FindFirst(BaseStartup.TenantClaimType)!.Value;

        public IActionResult List(string? searchQuery, string? catalogId)
        {
            ViewData["Products"] = _productGetService.GetProducts(TenantId, searchQuery, catalogId);
            // Both calls receive the same search text and catalog filter.
            return View(_productGetService.GetListViewModel(TenantId, searchQuery, catalogId));
        }

        public IActionResult Add()
        {
            return View(new ProductAddOrEditViewModel
            {
                CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId
            });
        }

        [HttpPost]
        public async Task<IActionResult> Add(ProductAddOrEditViewModel model)
        {
            var response = await _productWebAppService.AddAsync(model, TenantId);
            // Success goes to the new product's Overview by the id the service returned; add has
            // no returnUrl.
            return response.IsSuccess ? RedirectToAction("Overview", new { id = response.EntityId }) : FormWithErrors(model, response);
        }

        public IActionResult Edit(string id, string? returnUrl)
        {
            var model = _productGetService.GetEditViewModel(TenantId, id, returnUrl);
            return model == null ? NotFound() : View(model);
        }

        [HttpPost]
        public async Task<IActionResult> Edit(ProductAddOrEditViewModel model)
        {
            // Set before the service call, so the model keeps edit mode whether it is saved or
            // redrawn with errors.
            model.IsEditMode = true;
            var response = await _productWebAppService.UpdateAsync(model, TenantId);
            if (!response.IsSuccess)
            {
                return FormWithErrors(model, response);
            }

            // Only a local returnUrl is followed; otherwise the redirect goes to the product's
            // Overview, found by the posted ProductId.
            return Url.IsLocalUrl(model.ReturnUrl) ? Redirect(model.ReturnUrl) : RedirectToAction("Overview", new { id = model.ProductId });
        }

        public IActionResult Overview(string id)
        {
            var model = _productGetService.GetOverviewViewModel(TenantId, id);
            if (model == null)
            {
                return NotFound();
            }

            // Info is built from the product already loaded into the overview model rather than
            // from the id.
            ViewData["Info"] = _productGetService.GetInfoViewModel(TenantId, model.Product);
            return View(model);
        }

        public IActionResult ProductVariants(string id)
        {
            var model = _productGetService.GetProductVariantsViewModel(TenantId, id);
            if (model == null)
            {
                return NotFound();
            }

            ViewData["ProductVariants"] = _productGetService.GetProductVariants(TenantId, id);
            return View(model);
        }

        [HttpPost]
        public async Task<IActionResult> DeleteProductVariant(string id, string productVariantId)
        {
            var response = await _productWebAppService.DeleteProductVariantAsync(id, productVariantId, TenantId);
            // Errors are stored whatever the outcome, and TempData carries them over the redirect
            // where ViewData would not.
            TempData["Errors"] = response.Errors.ToArray();
            return RedirectToAction("ProductVariants", new { id });
        }

        [HttpPost]
        public async Task<IActionResult> Delete(string id)
        {
            var response = await _productWebAppService.DeleteAsync(id, TenantId);
            // Any failed delete is answered with 404, whatever its reason.
            return response.IsSuccess ? RedirectToAction("List") : NotFound();
        }

        public IActionResult Import()
        {
            return View();
        }

        /// <summary>Imports the sheet, or lists every error of it and imports nothing.</summary>
        [HttpPost]
        public async Task<IActionResult> Import(IFormFile? file)
        {
            if (file == null)
            {
                // Posting without a file just shows the empty upload form again.
                return RedirectToAction("Import");
            }

            // The stream is disposed when the action ends, after ImportAsync has been awaited.
            await using var stream = file.OpenReadStream();
            try
            {
                return View(await _productImportService.ImportAsync(stream, TenantId));
            }
            catch (InvalidDataException)
            {
                // Only InvalidDataException becomes this single InvalidFile error; any other
                // exception leaves the action.
                return View(ProductImportResult.Failed(new List<ProductImportValidationError>
                {
                    new() { ErrorCode = "InvalidFile", Message = "The file could not be read as an .xlsx workbook." }
                }));
            }
        }

        private IActionResult FormWithErrors(ProductAddOrEditViewModel model, ServerResponse response)
        {
            model.Errors = response.Errors;
            model.Category = _productGetService.GetCategory(TenantId, model.CategoryId);
            // View(model) takes its name from the running action, so the same helper redraws
            // either the Add or the Edit form.
            return View(model);
        }
    }
}
