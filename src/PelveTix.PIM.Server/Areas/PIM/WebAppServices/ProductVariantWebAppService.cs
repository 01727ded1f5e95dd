/*
 * Serves the product variant pages. Reads go straight to IPIMStorage and always filter on the
 * tenant and on DeletedUtc being null. Adds, updates and deletes are mapped into core models and
 * handed to IProductVariantService. The edit form round-trips through GetEditViewModel and
 * UpdateAsync, which share the NewProductId and ModifiedUtcDate fields. ToAddModel builds both the
 * add model and the update model, since the update model derives from the add model. Every
 * single-variant read goes through GetVariant, so an id from another tenant or a deleted variant
 * looks the same as a missing one.
 */
using Microsoft.EntityFrameworkCore;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Core.Services.ProductVariant;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.ProductVariant;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

/// <summary>
/// The product variant screens: reads of one tenant's live variants, writes through
/// IProductVariantService.
/// </summary>
public class ProductVariantWebAppService
{
    private readonly IPIMStorage _storage;
    private readonly IProductVariantService _productVariantService;
    private readonly SharedIdHelper _sharedIdHelper;

    public ProductVariantWebAppService(IPIMStorage storage, IProductVariantService productVariantService, SharedIdHelper sharedIdHelper)
    {
        _storage = storage;
        _productVariantService = productVariantService;
        _sharedIdHelper = sharedIdHelper;
    }

    /// <summary>The live variants whose name or id contains the query, ignoring case.</summary>
    public List<ProductVariantListModel> GetList(string tenantId, string? searchQuery)
    {
        // With a null or empty query only the tenant and deletion filters apply, so every live
        // variant is returned. Sorting by Name runs in the query, before the rows are converted.
        var variants = _storage.ProductVariants.Where(x => x.TenantId == tenantId && x.DeletedUtc == null);
        if (!string.IsNullOrEmpty(searchQuery))
        {
            // Wrapping the query in % makes the LIKE match the text anywhere in Name or
            // FriendlyId, not only at the start.
            var pattern = "%" + searchQuery + "%";
            variants = variants.Where(x => EF.Functions.Like(x.Name, pattern) || EF.Functions.Like(x.FriendlyId, pattern));
        }

        return PIMEntityConverter.ProductVariantHelper.EntitiesToListModel(variants.OrderBy(x => x.Name).ToList());
    }

    /// <summary>
    /// Starts a blank form bound to the product variant custom field entity. productId preselects
    /// the product through NewProductId, which is the value ToAddModel later saves as the variant's
    /// product.
    /// </summary>
    public ProductVariantAddOrEditViewModel NewViewModel(string? productId, string? returnUrl)
    {
        return new ProductVariantAddOrEditViewModel
        {
            CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityProductVariantDefinition.CustomFieldEntityDefinitionId,
            NewProductId = productId,
            ReturnUrl = returnUrl
        };
    }

    /// <summary>The edit form of a live variant, or null.</summary>
    public ProductVariantAddOrEditViewModel? GetEditViewModel(string tenantId, string productVariantId, string? returnUrl)
    {
        var variant = GetVariant(tenantId, productVariantId);
        if (variant == null)
        {
            return null;
        }

        // Reusing NewViewModel with the variant's current ProductId fills NewProductId. An edit
        // that leaves the product choice alone therefore saves the same product again.
        var model = NewViewModel(variant.ProductId, returnUrl);
        model.ProductVariantId = variant.ProductVariantId;
        model.Name = variant.Name;
        model.Description = variant.Description;
        model.FriendlyId = variant.FriendlyId;
        model.ExternalId = variant.ExternalId;
        model.TenantId = tenantId;
        model.DataEntrySource = variant.DataEntrySource;
        // Carries the variant's ModifiedUtc at load time through the form and back into
        // UpdateAsync.
        model.ModifiedUtcDate = variant.ModifiedUtc;
        model.ProductId = variant.ProductId;
        model.IsEditMode = true;
        return model;
    }

    public ProductVariantOverviewViewModel? GetOverviewViewModel(string tenantId, string productVariantId)
    {
        // Returns null for an unknown, deleted or other-tenant id. CategoryId is null when the
        // variant has no Product.
        var variant = GetVariant(tenantId, productVariantId);
        return variant == null ? null : new ProductVariantOverviewViewModel
        {
            ProductVariantId = variant.ProductVariantId,
            ProductId = variant.ProductId,
            CategoryId = variant.Product?.CategoryId
        };
    }

    /// <summary>The variant's own fields and the live vendors that offer it.</summary>
    public ProductVariantInfoViewModel GetInfoViewModel(string tenantId, string productVariantId)
    {
        // The lookup is forced non-null, so callers must pass the id of a live variant of this
        // tenant; otherwise the first member access throws. Linked vendors are kept only when they
        // belong to the same tenant and are not deleted.
        var variant = GetVariant(tenantId, productVariantId)!;
        return new ProductVariantInfoViewModel
        {
            ProductVariantId = variant.ProductVariantId,
            ProductId = variant.ProductId,
            Name = variant.Name,
            Description = variant.Description,
            FriendlyId = variant.FriendlyId,
            ExternalId = variant.ExternalId,
            CategoryId = variant.Product?.CategoryId,
            DataEntrySource = variant.DataEntrySource,
            TenantId = tenantId,
            CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityProductVariantDefinition.CustomFieldEntityDefinitionId,
            VendorsWithProductVariant = variant.VendorProductVariants
                .Select(x => x.Vendor)
                .Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
                .Select(PIMEntityConverter.VendorHelper.EntityToGetModel)
                .ToList()
        };
    }

    public Task<ServerResponse> AddAsync(ProductVariantAddOrEditViewModel model, string tenantId)
    {
        var addModel = ToAddModel(new ProductVariantAddModel(), model, tenantId);
        // Runs after ToAddModel has copied model.ProductVariantId, so any id posted with the form
        // is replaced by the generated one.
        addModel.ProductVariantId = _sharedIdHelper.GenerateUniqueMigrationSafeId<PIMIdDefinition.ProductVariant>(tenantId, "PIM");
        return _productVariantService.AddAsync(addModel, tenantId);
    }

    public Task<ServerResponse> UpdateAsync(ProductVariantAddOrEditViewModel model, string tenantId)
    {
        var updateModel = ToAddModel(new ProductVariantUpdateModel(), model, tenantId);
        // Passes the service the modification date the edit form was loaded with, as set in
        // GetEditViewModel.
        updateModel.ModifiedUtcDate = model.ModifiedUtcDate;
        return _productVariantService.UpdateAsync(updateModel, tenantId);
    }

    public Task<ServerResponse> DeleteAsync(string productVariantId, string tenantId)
    {
        return _productVariantService.DeleteAsync(productVariantId, tenantId);
    }

    /// <summary>The product is the one chosen in NewProductId.</summary>
    private static T ToAddModel<T>(T target, ProductVariantAddOrEditViewModel model, string tenantId) where T : ProductVariantAddModel
    {
        // Fills both add and update models. TenantId always comes from the argument, never from
        // the posted form.
        target.ProductVariantId = model.ProductVariantId;
        target.Name = model.Name;
        target.Description = model.Description;
        target.FriendlyId = model.FriendlyId;
        target.ExternalId = model.ExternalId;
        target.TenantId = tenantId;
        target.DataEntrySource = model.DataEntrySource;
        target.ProductId = model.NewProductId;
        target.CustomFieldValues = model.CustomFieldValues;
        return target;
    }

    private Core.Data.Entities.ProductVariant? GetVariant(string tenantId, string productVariantId)
    {
        // Every read of one variant uses this lookup: the id and tenant must match and the row
        // must not be soft deleted, otherwise the result is null.
        return _storage.ProductVariants.FirstOrDefault(x => x.TenantId == tenantId && x.DeletedUtc == null && x.ProductVariantId == productVariantId);
    }
}
