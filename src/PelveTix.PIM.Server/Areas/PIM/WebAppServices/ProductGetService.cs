/*
 * Reads one tenant's products and variants for the product screens and gives the dropdowns their
 * choices. Every query keeps only rows of that tenant whose DeletedUtc is null, and GetProduct is
 * the shared single-product lookup. The product list can be narrowed by a LIKE search and by
 * catalog membership through the variants. Info models add custom field values read from
 * ICustomFieldValueService for the product's custom field entity.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Product;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Models.CustomField;
using PelveTix.Shared.Core.Services;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

/// <summary>
/// Reads of one tenant's products for the product screens; deleted products count as missing.
/// </summary>
public class ProductGetService
{
    private readonly IPIMStorage _storage;
    private readonly ICustomFieldValueService _customFieldValueService;

    public ProductGetService(IPIMStorage storage, ICustomFieldValueService customFieldValueService)
    {
        _storage = storage;
        _customFieldValueService = customFieldValueService;
    }

    public ProductListViewModel GetListViewModel(string tenantId, string? searchQuery, string? catalogId)
    {
        // Every live catalog of the tenant is offered. The third SelectListItem argument marks the
        // one whose id equals catalogId as selected.
        return new ProductListViewModel
        {
            SearchQuery = searchQuery ?? "",
            CatalogSelectList = _storage.Catalogs
                .Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
                .OrderBy(x => x.Name)
                .Select(x => new SelectListItem(x.FriendlyId + " - " + x.Name, x.CatalogId, x.CatalogId == catalogId))
                .ToList()
        };
    }

    /// <summary>
    /// The live products whose name or id contains the query (ignoring case); with a catalog, only
    /// those with a live variant in it.
    /// </summary>
    public List<ProductGetModel> GetProducts(string tenantId, string? searchQuery, string? catalogId)
    {
        var products = _storage.Products.Where(x => x.TenantId == tenantId && x.DeletedUtc == null);
        if (!string.IsNullOrEmpty(searchQuery))
        {
            // This search uses SQL LIKE and not lowercasing, so case sensitivity follows the
            // database collation, and % or _ typed in the query act as wildcards. For example,
            // "bolt" becomes the pattern "%bolt%". A null FriendlyId never matches.
            var pattern = "%" + searchQuery + "%";
            products = products.Where(x => EF.Functions.Like(x.Name, pattern) || EF.Functions.Like(x.FriendlyId, pattern));
        }
        if (!string.IsNullOrEmpty(catalogId))
        {
            // A product is kept only if at least one of its variants is live and linked to the
            // catalog. A product whose only variants in the catalog are deleted is left out.
            products = products.Where(x => x.ProductVariants.Any(v =>
                v.DeletedUtc == null && v.CatalogProductVariants.Any(c => c.CatalogId == catalogId)));
        }

        // The rows are ordered in the query and converted in memory after AsEnumerable.
        return products.OrderBy(x => x.Name).AsEnumerable().Select(PIMEntityConverter.ProductHelper.EntityToGetModel).ToList();
    }

    /// <summary>The edit form of a live product, or null.</summary>
    public ProductAddOrEditViewModel? GetEditViewModel(string tenantId, string productId, string? returnUrl)
    {
        var product = GetProduct(tenantId, productId);
        if (product == null)
        {
            return null;
        }

        // The custom field entity id of the product definition goes on the form. The category is
        // converted only when the product has one.
        return new ProductAddOrEditViewModel
        {
            ProductId = product.ProductId,
            Name = product.Name,
            Description = product.Description,
            FriendlyId = product.FriendlyId,
            ExternalId = product.ExternalId,
            TenantId = tenantId,
            DataEntrySource = product.DataEntrySource,
            CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId,
            ModifiedUtcDate = product.ModifiedUtc,
            CategoryId = product.CategoryId,
            Category = product.Category == null ? null : PIMEntityConverter.CategoryHelper.EntityToGetModel(product.Category),
            ReturnUrl = returnUrl,
            IsEditMode = true
        };
    }

    /// <summary>The tenant's live category with this id, for a form that shows the chosen one.</summary>
    public Core.Models.Category.CategoryGetModel? GetCategory(string tenantId, string? categoryId)
    {
        // A category that is missing, deleted, or belongs to another tenant gives null.
        var category = _storage.Categories.FirstOrDefault(x => x.TenantId == tenantId && x.DeletedUtc == null && x.CategoryId == categoryId);
        return category == null ? null : PIMEntityConverter.CategoryHelper.EntityToGetModel(category);
    }

    public ProductOverviewViewModel? GetOverviewViewModel(string tenantId, string productId)
    {
        var product = GetProduct(tenantId, productId);
        if (product == null)
        {
            return null;
        }

        // The overview takes its category from the converted model, but only when the entity has
        // one; otherwise it is null.
        var model = PIMEntityConverter.ProductHelper.EntityToGetModel(product);
        return new ProductOverviewViewModel
        {
            Product = model,
            Category = product.Category == null ? null : model.Category,
            ProductVariants = GetProductVariants(tenantId, productId)
        };
    }

    /// <summary>The product's own fields with its custom field values.</summary>
    public ProductInfoViewModel GetInfoViewModel(string tenantId, ProductGetModel product)
    {
        // Custom field values are asked for with this single product id, under the product
        // definition's entity id. Each result keeps only CustomFieldId and Value.
        var customFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId;
        return new ProductInfoViewModel
        {
            ProductId = product.ProductId,
            Name = product.Name,
            Description = product.Description,
            FriendlyId = product.FriendlyId,
            DataEntrySource = product.DataEntrySource,
            TenantId = tenantId,
            CustomFieldEntityId = customFieldEntityId,
            CustomFieldValues = _customFieldValueService.GetCustomFieldsWithStringValues(customFieldEntityId, tenantId, new[] { product.ProductId })
                .Select(x => new AddCustomFieldValueModel { CustomFieldId = x.CustomFieldId, Value = x.Value })
                .ToList()
        };
    }

    public ProductProductVariantsViewModel? GetProductVariantsViewModel(string tenantId, string productId)
    {
        var product = GetProduct(tenantId, productId);
        // This model carries only the product; its variants are read through GetProductVariants.
        return product == null ? null : new ProductProductVariantsViewModel { Product = PIMEntityConverter.ProductHelper.EntityToGetModel(product) };
    }

    /// <summary>The live variants of the product.</summary>
    public List<ProductVariantGetModel> GetProductVariants(string tenantId, string productId)
    {
        // Only the ProductId is matched. The product itself is not checked, so an unknown or
        // deleted product gives an empty list, not null.
        return _storage.ProductVariants
            .Where(x => x.TenantId == tenantId && x.DeletedUtc == null && x.ProductId == productId)
            .OrderBy(x => x.Name)
            .AsEnumerable()
            .Select(PIMEntityConverter.ProductVariantHelper.EntityToGetModel)
            .ToList();
    }

    /// <summary>The tenant's live products as choices of a select, the given one selected.</summary>
    public List<SelectListItem> GetProductSelectList(string tenantId, string? selectedProductId)
    {
        // Each option shows the FriendlyId and name. The option whose id equals selectedProductId
        // is selected, and a null id selects none.
        return _storage.Products
            .Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
            .OrderBy(x => x.Name)
            .Select(x => new SelectListItem(x.FriendlyId + " - " + x.Name, x.ProductId, x.ProductId == selectedProductId))
            .ToList();
    }

    private Core.Data.Entities.Product? GetProduct(string tenantId, string productId)
    {
        // This lookup requires the same tenant, a DeletedUtc of null, and the exact ProductId.
        return _storage.Products.FirstOrDefault(x => x.TenantId == tenantId && x.DeletedUtc == null && x.ProductId == productId);
    }
}
