/*
 * Serves the category screens. Every lookup goes through GetCategory, which returns only this
 * tenant's categories whose DeletedUtc is null. Lists and search are built as a query and
 * converted in memory after ordering. Overview, info and products models are each built from a
 * fresh lookup. Saves map the form into a CategoryUpdateModel and call ICategoryService,
 * generating an id only when adding.
 */
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.Category;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Services.Category;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Category;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

/// <summary>
/// What the category screens read, always from one tenant's live categories, and their saves
/// through ICategoryService.
/// </summary>
public class CategoryWebAppService
{
    private readonly IPIMStorage _storage;
    private readonly ICategoryService _categoryService;
    private readonly SharedIdHelper _idHelper;

    public CategoryWebAppService(IPIMStorage storage, ICategoryService categoryService, SharedIdHelper idHelper)
    {
        _storage = storage;
        _categoryService = categoryService;
        _idHelper = idHelper;
    }

    /// <summary>
    /// The categories whose name or id contains the query, ignoring case; all of them for an empty
    /// query.
    /// </summary>
    public List<CategoryGetModel> GetList(string tenantId, string? searchQuery)
    {
        // The list starts from the tenant's categories that have not been soft-deleted.
        var categories = _storage.Categories.Where(x => x.TenantId == tenantId && x.DeletedUtc == null);
        if (!string.IsNullOrEmpty(searchQuery))
        {
            var search = searchQuery.ToLower();
            // This is a case-insensitive match on the name or FriendlyId, and a null FriendlyId
            // counts as "". For example, "bolt" matches "Bolts & Nuts".
            categories = categories.Where(x => x.Name.ToLower().Contains(search) || (x.FriendlyId ?? "").ToLower().Contains(search));
        }
        // The rows are ordered by name in the query, then converted in memory.
        return categories.OrderBy(x => x.Name).AsEnumerable().Select(PIMEntityConverter.CategoryHelper.EntityToGetModel).ToList();
    }

    public CategoryAddOrEditViewModel? GetEditViewModel(string tenantId, string id)
    {
        var category = GetCategory(tenantId, id);
        // The form is marked as edit mode here, so SaveAsync updates this category and does not
        // add a new one.
        return category == null ? null : new CategoryAddOrEditViewModel
        {
            CategoryId = category.CategoryId,
            Name = category.Name,
            Description = category.Description,
            FriendlyId = category.FriendlyId,
            ExternalId = category.ExternalId,
            TenantId = category.TenantId,
            DataEntrySource = category.DataEntrySource,
            ModifiedUtcDate = category.ModifiedUtc,
            IsEditMode = true
        };
    }

    /// <summary>Updates the category in edit mode, otherwise adds it under a new id.</summary>
    public Task<ServerResponse> SaveAsync(CategoryAddOrEditViewModel model, string tenantId)
    {
        // A new id is generated for the Category id definition only when adding; an edit keeps the
        // posted CategoryId.
        var data = new CategoryUpdateModel
        {
            CategoryId = model.IsEditMode ? model.CategoryId : _idHelper.GenerateUniqueMigrationSafeId<PIMIdDefinition.Category>(tenantId, "PIM"),
            Name = model.Name,
            Description = model.Description,
            FriendlyId = model.FriendlyId,
            ExternalId = model.ExternalId,
            DataEntrySource = model.DataEntrySource,
            ModifiedUtcDate = model.ModifiedUtcDate,
            CustomFieldValues = model.CustomFieldValues
        };
        return model.IsEditMode ? _categoryService.UpdateAsync(data, tenantId) : _categoryService.AddAsync(data, tenantId);
    }

    public CategoryOverviewViewModel? GetOverviewViewModel(string tenantId, string id)
    {
        var category = GetCategory(tenantId, id);
        // The products come from the entity's own collection. Deleted ones are dropped and the
        // rest are ordered by name.
        return category == null ? null : new CategoryOverviewViewModel
        {
            CategoryId = category.CategoryId,
            FriendlyId = category.FriendlyId,
            Name = category.Name,
            Products = GetProducts(category)
        };
    }

    public CategoryInfoViewModel? GetInfoViewModel(string tenantId, string id)
    {
        var category = GetCategory(tenantId, id);
        return category == null ? null : new CategoryInfoViewModel
        {
            CategoryId = category.CategoryId,
            Name = category.Name,
            Description = category.Description,
            FriendlyId = category.FriendlyId,
            ExternalId = category.ExternalId,
            DataEntrySource = category.DataEntrySource,
            TenantId = category.TenantId
        };
    }

    public CategoryProductsViewModel? GetProductsViewModel(string tenantId, string id)
    {
        var category = GetCategory(tenantId, id);
        // This model holds only the category. Its products are read separately through
        // GetProducts.
        return category == null ? null : new CategoryProductsViewModel { Category = PIMEntityConverter.CategoryHelper.EntityToGetModel(category) };
    }

    /// <summary>The category's live products.</summary>
    public List<ProductGetModel> GetProducts(string tenantId, string id)
    {
        var category = GetCategory(tenantId, id);
        // A missing or deleted category gives an empty list, not null, so the result cannot tell a
        // missing category from one with no products.
        return category == null ? new List<ProductGetModel>() : GetProducts(category);
    }

    private static List<ProductGetModel> GetProducts(Core.Data.Entities.Category category) =>
        category.Products.Where(x => x.DeletedUtc == null).OrderBy(x => x.Name).Select(PIMEntityConverter.ProductHelper.EntityToGetModel).ToList();

    private Core.Data.Entities.Category? GetCategory(string tenantId, string id) =>
        _storage.Categories.FirstOrDefault(x => x.CategoryId == id && x.TenantId == tenantId && x.DeletedUtc == null);
}
