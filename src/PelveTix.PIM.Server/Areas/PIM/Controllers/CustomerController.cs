/*
 * Admin pages for the signed-in tenant's customers, covering list, overview, add, edit and delete.
 * Saving validates only the address on the server before handing the model to
 * CustomerWebAppService. Any failure redraws the form with the collected messages.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelveTix.Base.Server;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Services.Customer;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Customer;
using PelveTix.PIM.Server.Areas.PIM.WebAppServices;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Server.Areas.PIM.Controllers;

[Area("PIM")]
[Authorize(Policy = PIMCoreAppConfigDefinition.AdminPolicy)]
[AutoValidateAntiforgeryToken]
public class CustomerController : Controller
{
    private readonly CustomerWebAppService _customerWebAppService;
    private readonly ICustomerService _customerService;

    public CustomerController(CustomerWebAppService customerWebAppService, ICustomerService customerService)
    {
        _customerWebAppService = customerWebAppService;
        _customerService = customerService;
    }

    /// <summary>
    /// Throws when the tenant claim is missing, since FindFirst then returns null.
    /// </summary>
    private string TenantId => User.FindFirst(BaseStartup.TenantClaimType)!.Value;

    public IActionResult List(string? searchQuery)
    {
        ViewData["Customers"] = _customerWebAppService.GetList(TenantId, searchQuery);
        // Named explicitly because Delete calls this method on failure.
        return View("List", new CustomerListViewModel { SearchQuery = searchQuery ?? "" });
    }

    public IActionResult Overview(string id)
    {
        var customer = _customerWebAppService.GetCustomer(TenantId, id, true);
        // The tenant id is handed to the view model too, beside the customer.
        return customer == null ? NotFound() : View(new CustomerOverviewViewModel { Customer = customer, TenantId = TenantId });
    }

    public IActionResult Add(string? returnUrl)
    {
        return View("AddOrEdit", new CustomerAddOrEditViewModel { ReturnUrl = returnUrl });
    }

    [HttpPost]
    public Task<IActionResult> Add(CustomerAddOrEditViewModel model)
    {
        // Overwrites any posted value.
        model.IsEditMode = false;
        return SaveAsync(model);
    }

    public IActionResult Edit(string id, string? returnUrl)
    {
        var model = _customerWebAppService.GetEditViewModel(TenantId, id);
        if (model == null)
        {
            return NotFound();
        }
        model.ReturnUrl = returnUrl;
        return View("AddOrEdit", model);
    }

    [HttpPost]
    public Task<IActionResult> Edit(CustomerAddOrEditViewModel model)
    {
        model.IsEditMode = true;
        return SaveAsync(model);
    }

    [HttpPost]
    public async Task<IActionResult> Delete(string id)
    {
        var response = await _customerService.DeleteAsync(id, TenantId);
        if (!response.IsSuccess)
        {
            ViewData["Errors"] = response.Errors;
            return List(null);
        }
        return RedirectToAction(nameof(List));
    }

    private async Task<IActionResult> SaveAsync(CustomerAddOrEditViewModel model)
    {
        // The service reports missing and too long fields itself, so of the model's own checks
        // only the address formats are shown.
        ModelState.Clear();
        // Clearing first drops the binding and validation errors of the whole form, so only the
        // address checks decide here, stored under the "Address" prefix. When any of them fail,
        // the service is not called at all and their messages become the response's errors.
        var response = TryValidateModel(model.Address, nameof(model.Address))
            ? await _customerWebAppService.SaveAsync(model, TenantId)
            : new ServerResponse { Errors = ModelState.Values.SelectMany(x => x.Errors).Select(x => x.ErrorMessage).ToList() };
        if (response.IsSuccess)
        {
            // A local returnUrl wins. Otherwise the redirect goes to Overview of the id the
            // service returned, or of the posted CustomerId when it returned none.
            return Url.IsLocalUrl(model.ReturnUrl) ? Redirect(model.ReturnUrl) : RedirectToAction(nameof(Overview), new { id = response.EntityId ?? model.CustomerId });
        }
        model.Errors = response.Errors;
        // Link for the view to reload the stored customer, keeping the returnUrl.
        ViewData["ReloadUrl"] = Url.Action(nameof(Edit), new { id = model.CustomerId, returnurl = model.ReturnUrl });
        return View("AddOrEdit", model);
    }
}
