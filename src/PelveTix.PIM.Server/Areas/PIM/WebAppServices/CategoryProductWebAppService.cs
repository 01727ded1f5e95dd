/*
 * Serves a category's product page: it builds the page model for one category, lists the tenant's
 * products that can be picked, and passes adding and removing product links to
 * CategoryProductService. Every lookup and call is scoped by tenant id as well as category id.
 */
using PelveTix.PIM.Core.Data;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.CategoryProducts;
using PelveTix.PIM.Core.Services.Category;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using Microsoft.EntityFrameworkCore;
using PelveTix.Shared.Core.Services;
using System;
using PelveTix.PIM.Core.Models.Category;
using PelveTix.Shared.Core.Models;
using PelveTix.Shared.Core.Types;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

public class CategoryProductWebAppService
{
    private readonly IPIMStorage _storage;
    private readonly ILogger _logger;
    private readonly ICustomFieldValueService _customFieldValueService;
    private readonly CategoryProductService _categoryProductService;
    private readonly IDateTimeProvider _dateTimeProvider;


    public CategoryProductWebAppService(IPIMStorage storage, ILogger<CategoryWebAppService> logger,
        ICustomFieldValueService customFieldValueService, CategoryProductService categoryProductService, IDateTimeProvider dateTimeProvider)
    {
        _storage = storage;
        _logger = logger;
        _customFieldValueService = customFieldValueService;
        _categoryProductService = categoryProductService;
        _dateTimeProvider = dateTimeProvider;
    }

    public CategoryProductViewModel GetViewModel(string tenantId, string categoryId)
    {
        // Matching on both category id and tenant id means a category owned by another tenant is
        // treated as not found.
        var category = _storage.Categories.FirstOrDefault(x => x.CategoryId == categoryId && x.TenantId == tenantId);
        if (category == null)
        {
            // Callers get an exception rather than a null model when the lookup fails.
            throw new NullReferenceException("No category found with provided id: "+categoryId);
        }
        return new CategoryProductViewModel { CategoryId =category.CategoryId, CategoryName = category.Name };
    }

    /// <summary>The tenant's live products that are not in the category, to choose from.</summary>
    public List<SelectListItem> GetProductsToAdd(string tenantId, string categoryId)
    {
        // Deleted products are left out. Each item shows "FriendlyId - Name" and carries the
        // ProductId as its value, ordered by name.
        return _storage.Products.Where(x => x.TenantId == tenantId && x.DeletedUtc == null && x.CategoryId != categoryId)
            .OrderBy(x => x.Name)
            .Select(x => new SelectListItem(x.FriendlyId + " - " + x.Name, x.ProductId))
            .ToList();
    }

    public ServerResponse AddProducts(List<string> ids, string categoryId, string tenantId)
    {
        try
        {
            // Exceptions from the service pass to the caller unchanged, unlike in
            // DeleteConnection.
            var response = _categoryProductService.AddProductsToCategory(ids, categoryId, tenantId);
            return response;
        }
        catch (Exception ex)
        {
            throw;
        }
    }

    public ServerResponse DeleteConnection(string productId, string categoryId, string tenantId)
    {
        try
        {
            var result = _categoryProductService.DeleteConnection(productId, categoryId, tenantId);
            return result;
        }
        catch (Exception ex)
        {
            // Failures become an error response. It uses the inner exception's message when there
            // is one, else the outer message.
            return ServerResponse.WithError(ex.InnerException?.Message ?? ex.Message);
        }


    }




}
