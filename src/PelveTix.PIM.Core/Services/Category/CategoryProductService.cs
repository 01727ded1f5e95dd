/*
 * Links and unlinks products and categories within one tenant, writing through the PIM storage and
 * stamping modification times from the injected clock. Both operations look up the category first
 * and stop with a single error if it is missing. Adding then works product by product and collects
 * errors without stopping, while removal handles exactly one product. Products whose
 * DataEntrySource is System are guarded, so their category links are left to the sync.
 */
using PelveTix.PIM.Core.Data;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Models;
using PelveTix.Shared.Core.Services;

namespace PelveTix.PIM.Core.Services.Category;

public class CategoryProductService
{
    private readonly IPIMStorage _storage;
    private readonly ICustomFieldValueService _customFieldValueService;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IInstanceContractBaseCreator _instanceContractBaseCreator;

    public CategoryProductService(IPIMStorage storage, ICustomFieldValueService customFieldValueService,
        IDateTimeProvider dateTimeProvider, IDbTransactionHandler customDbTransactionHandler, IInstanceContractBaseCreator instanceContractBaseCreator)
    {
        _storage = storage;
        _customFieldValueService = customFieldValueService;
        _dateTimeProvider = dateTimeProvider;
        _instanceContractBaseCreator = instanceContractBaseCreator;
    }

    /// <summary>
    /// Puts the tenant's live products with the given ids in the category. A product whose
    /// category the ERP sync set, or an unknown id, is reported and left as it is.
    /// </summary>
    public ServerResponse AddProductsToCategory(List<string> ids, string categoryId, string tenantId)
    {
        var response = new ServerResponse { EntityId = categoryId };
        var category = _storage.Categories.FirstOrDefault(x => x.CategoryId == categoryId && x.TenantId == tenantId && x.DeletedUtc == null);
        if (category == null)
        {
            response.Errors.Add("Entity could not be found, or it might have been deleted");
            return response;
        }

        var now = _dateTimeProvider.Now();
        var added = false;
        // A null list is treated as empty, so the category stays untouched and nothing is saved.
        foreach (var id in ids ?? new List<string>())
        {
            var product = _storage.Products.FirstOrDefault(x => x.ProductId == id && x.TenantId == tenantId && x.DeletedUtc == null);
            if (product == null)
            {
                response.Errors.Add($"Failed to add product {id} to category. Entity could not be found, or it might have been deleted");
                continue;
            }
            // A System product may be added to the category it already has, which only refreshes
            // its ModifiedUtc; moving it to another category is refused.
            if (product.DataEntrySource == DataEntrySource.System && product.CategoryId != categoryId)
            {
                response.Errors.Add($"Failed to add product {product.FriendlyId} to category. Relation handled by ERP");
                continue;
            }
            // Setting the foreign key is what moves the product, so a product already in another
            // category leaves that one.
            product.CategoryId = categoryId;
            product.ModifiedUtc = now;
            added = true;
        }

        // Saving happens if at least one product changed, even when other ids failed: with ids [a,
        // b] where b is unknown, a is moved and saved while the response still carries one error.
        if (added)
        {
            category.ModifiedUtc = now;
            _storage.SaveChanges();
        }
        return response;
    }

    /// <summary>
    /// Takes the product out of the category; the product remains. A link made by the ERP sync
    /// can only be changed by the sync.
    /// </summary>
    public ServerResponse DeleteConnection(string productId, string categoryId, string tenantId)
    {
        var category = _storage.Categories.FirstOrDefault(x => x.CategoryId == categoryId && x.TenantId == tenantId);
        if (category == null)
        {
            return ServerResponse.WithError("Entity could not be found, or it might have been deleted");
        }

        // The product is looked up among the category's own products, so a product in another
        // category reports not found rather than being unlinked.
        var product = category.Products.FirstOrDefault(x => x.ProductId == productId);
        if (product == null)
        {
            return ServerResponse.WithError("Failed to remove product from category. Entity could not be found, or it might have been deleted");
        }

        // System products are refused whatever their category, so links made by the sync can't be
        // removed here.
        if (product.DataEntrySource == DataEntrySource.System)
        {
            return ServerResponse.WithError("Failed to remove product from category. Relation handled by ERP");
        }

        // Both the navigation collection and the foreign key are cleared so the tracked entities
        // agree before saving.
        category.Products.Remove(product);
        product.CategoryId = null;
        product.ModifiedUtc = _dateTimeProvider.Now();
        category.ModifiedUtc = _dateTimeProvider.Now();
        _storage.SaveChanges();
        // Success returns the product id, not the category id that the add path returns.
        return new ServerResponse { EntityId = productId };
    }
}
