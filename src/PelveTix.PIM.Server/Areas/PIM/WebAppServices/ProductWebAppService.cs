/*
 * Maps the product add and edit forms onto ProductAddModel and ProductUpdateModel and passes them
 * to IProductService under the given tenant, along with deletes of products and of one variant of
 * a product. ToAddModel serves both writes because the update model derives from the add model.
 * AddAsync then replaces the id with a newly generated one, and UpdateAsync adds the modification
 * date carried by the form.
 */
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Core.Services.Product;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Product;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

/// <summary>
/// Product writes of the product screens, scoped to one tenant and done by IProductService.
/// </summary>
public class ProductWebAppService
{
    private readonly IProductService _productService;
    private readonly SharedIdHelper _sharedIdHelper;

    public ProductWebAppService(IProductService productService, SharedIdHelper sharedIdHelper)
    {
        _productService = productService;
        _sharedIdHelper = sharedIdHelper;
    }

    public Task<ServerResponse> AddAsync(ProductAddOrEditViewModel model, string tenantId)
    {
        var addModel = ToAddModel(new ProductAddModel(), model, tenantId);
        // Runs after ToAddModel, so the generated id replaces whatever ProductId the form posted.
        addModel.ProductId = _sharedIdHelper.GenerateUniqueMigrationSafeId<PIMIdDefinition.Product>(tenantId, "PIM");
        return _productService.AddAsync(addModel, tenantId);
    }

    public Task<ServerResponse> UpdateAsync(ProductAddOrEditViewModel model, string tenantId)
    {
        var updateModel = ToAddModel(new ProductUpdateModel(), model, tenantId);
        // Passes the service the date the form carried, unchanged.
        updateModel.ModifiedUtcDate = model.ModifiedUtcDate;
        return _productService.UpdateAsync(updateModel, tenantId);
    }

    public Task<ServerResponse> DeleteAsync(string productId, string tenantId)
    {
        return _productService.DeleteAsync(productId, tenantId);
    }

    public Task<ServerResponse> DeleteProductVariantAsync(string productId, string productVariantId, string tenantId)
    {
        return _productService.DeleteProductVariantAsync(productId, productVariantId, tenantId);
    }

    /// <summary>
    /// The form posts its category select as NewCategoryId, which becomes the model's CategoryId; a
    /// read-only form posts the kept CategoryId instead.
    /// </summary>
    private static T ToAddModel<T>(T target, ProductAddOrEditViewModel model, string tenantId) where T : ProductAddModel
    {
        // Writes CategoryId back into the posted view model itself, so the caller's model changes
        // too, before the values are copied to target.
        if (!model.IsReadOnlyField())
        {
            model.CategoryId = model.NewCategoryId;
        }

        target.ProductId = model.ProductId;
        target.Name = model.Name;
        target.Description = model.Description;
        target.FriendlyId = model.FriendlyId;
        target.ExternalId = model.ExternalId;
        // The tenant always comes from the argument, not from the posted model.
        target.TenantId = tenantId;
        target.DataEntrySource = model.DataEntrySource;
        target.CategoryId = model.CategoryId;
        target.CustomFieldValues = model.CustomFieldValues;
        return target;
    }
}
