/*
 * Creates, updates and soft-deletes PIM products. Each write exists twice: one overload takes a
 * base transaction handler and a PIM transaction from the caller, and the other wraps the same
 * call in InTransactionsAsync, which opens both, passes them in and commits. Adds and updates
 * validate, write custom field values through the base handler, set the product row, then save the
 * base side before the PIM side. Deletes and the sync date query use the scoped storage alone,
 * with one save and no explicit transaction.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Models;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Types;

namespace PelveTix.PIM.Core.Services.Product;

/// <summary>
/// Writes product rows through the PIM storage and custom field values through a separate
/// base-database transaction handler. The overloads without a handler open both transactions
/// themselves.
/// </summary>
public class ProductService : IProductService
{
    /// <summary>
    /// Scoped storage used by the deletes, the sync date query and every wrapper overload; its
    /// transaction is the one InTransactionsAsync opens.
    /// </summary>
    private readonly IPIMStorage _storage;
    private readonly ICustomFieldValueService _customFieldValueService;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IInstanceContractBaseCreator _instanceContractBaseCreator;
    /// <summary>
    /// Supplies a storage only when a caller of a handler overload passes none.
    /// </summary>
    private readonly ICustomDbFactory _dbFactory;

    public ProductService(
        IPIMStorage storage,
        ICustomFieldValueService customFieldValueService,
        IDateTimeProvider dateTimeProvider,
        IDbTransactionHandler customDbTransactionHandler,
        IInstanceContractBaseCreator instanceContractBaseCreator,
        ICustomDbFactory dbFactory)
    {
        _storage = storage;
        _customFieldValueService = customFieldValueService;
        _dateTimeProvider = dateTimeProvider;
        _instanceContractBaseCreator = instanceContractBaseCreator;
        _dbFactory = dbFactory;
    }

    /// <inheritdoc />
    public async Task<ServerResponse> AddAsync(
        ProductAddModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default,
        bool categoryMustExistValidation = true)
    {
        // EntityId is set first so the early error returns still name the product.
        var response = new ServerResponse { EntityId = model.ProductId };
        storage ??= _dbFactory.Create();

        // Friendly IDs are unique per tenant among products that are not soft-deleted.
        if (await storage.Products.FirstOrDefaultAsync(x =>
                x.TenantId == tenantId && x.DeletedUtc == null && x.FriendlyId == model.FriendlyId, cancellationToken) != null)
        {
            response.Errors.Add(CommonErrors.IdNotUnique);
            return response;
        }

        // Left null when the check is off or no CategoryId is given; the validator receives the
        // flag and the category and decides.
        Data.Entities.Category category = null;
        if (categoryMustExistValidation && !string.IsNullOrEmpty(model.CategoryId))
        {
            // Soft-deleted categories are filtered out here, so to the validator a deleted
            // category looks missing, unlike in UpdateAsync.
            category = await storage.Categories.FirstOrDefaultAsync(
                x => x.TenantId == tenantId && x.DeletedUtc == null && x.CategoryId == model.CategoryId, cancellationToken);
        }

        var modelErrors = new ProductAddValidator(model, categoryMustExistValidation, category).Run();
        // Any validation error returns before anything is written or saved.
        if (modelErrors.Any())
        {
            response.Errors = modelErrors;
            return response;
        }

        // A null or empty CategoryId is stored as null, so the product has no category.
        var newModel = new Data.Entities.Product(tenantId)
        {
            CreatedUtc = _dateTimeProvider.Now(),
            ProductId = model.ProductId,
            Name = model.Name,
            FriendlyId = model.FriendlyId,
            ExternalId = model.ExternalId,
            Description = model.Description,
            ModifiedUtc = _dateTimeProvider.Now(),
            DataEntrySource = model.DataEntrySource,
            CategoryId = string.IsNullOrEmpty(model.CategoryId) ? null : model.CategoryId,
        };

        // Only system-sourced entries carry a sync date.
        if (model.DataEntrySource == DataEntrySource.System)
        {
            newModel.SyncDateUtc = model.SyncDateUtc;
        }

        // Custom field values are written under the model's ProductId, so that id must be set
        // before this call.
        await _customFieldValueService.AddValuesForEntityAsync(
            model.CustomFieldValues, model.ProductId, tenantId, dbBaseTransactionHandler, cancellationToken);

        await storage.AddAsync(newModel, cancellationToken);
        // The base side is saved before the PIM side; inside InTransactionsAsync both saves stay
        // uncommitted, and a failing PIM save rolls back the base changes as well.
        await dbBaseTransactionHandler.SaveChangesAsync(cancellationToken);
        await storage.SaveChangesAsync(cancellationToken);

        return response;
    }

    public Task<ServerResponse> AddAsync(
        ProductAddModel model,
        string tenantId,
        CancellationToken cancellationToken = default,
        bool categoryMustExistValidation = true)
    {
        // Passes _storage, so the PIM writes run in the transaction InTransactionsAsync opened on
        // that same storage.
        return InTransactionsAsync(model.ProductId, (handler, transaction) =>
            AddAsync(model, tenantId, handler, transaction, _storage, cancellationToken, categoryMustExistValidation), cancellationToken);
    }

    /// <summary>
    /// Soft delete. Deleting an already deleted product succeeds without touching its timestamps.
    /// </summary>
    public async Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default)
    {
        var response = new ServerResponse();
        // The lookup ignores DeletedUtc, so a soft-deleted product is found and leaves at the
        // early return below; only a missing id or another tenant's product gives this error.
        var entity = await _storage.Products.FirstOrDefaultAsync(x => x.ProductId == id && x.TenantId == tenantId, cancellationToken);

        if (entity == null)
        {
            response.Errors.Add("Entity could not be found, or it might have been deleted");
            return response;
        }

        if (entity.DeletedUtc != null) return response;

        // One timestamp read, so DeletedUtc and ModifiedUtc end up equal.
        var deleteDate = _dateTimeProvider.Now();
        entity.DeletedUtc = deleteDate;
        entity.ModifiedUtc = deleteDate;
        // This method changes only the product row; variants and custom field values are not
        // touched.
        await _storage.SaveChangesAsync(cancellationToken);

        return response;
    }

    /// <summary>
    /// Takes the variant off the product; the variant stays. A link made by the ERP sync can only
    /// be changed by the sync.
    /// </summary>
    public async Task<ServerResponse> DeleteProductVariantAsync(string productId, string variantId, string tenantId, CancellationToken cancellationToken = default)
    {
        var response = new ServerResponse();
        // Soft-deleted products are found too, so a variant can still be taken off a deleted
        // product.
        var product = await _storage.Products.FirstOrDefaultAsync(x => x.ProductId == productId && x.TenantId == tenantId, cancellationToken);

        if (product == null)
        {
            response.Errors.Add("Entity could not be found, or it might have been deleted");
            return response;
        }

        // Only the product's own variants are searched, so a variant id of another product gets
        // the not-found error.
        var variant = product.ProductVariants.FirstOrDefault(x => x.ProductVariantId == variantId);
        if (variant == null)
        {
            response.Errors.Add("Failed to remove product variant from product. Entity could not be found, or it might have been deleted");
            return response;
        }

        if (variant.DataEntrySource == DataEntrySource.System)
        {
            response.Errors.Add("Failed to remove product variant from product. Relation handled by ERP");
            return response;
        }

        // The link is cleared on both sides so the tracked product and variant agree before the
        // save; both rows get a new ModifiedUtc.
        product.ProductVariants.Remove(variant);
        variant.ProductId = null;
        variant.ModifiedUtc = _dateTimeProvider.Now();
        product.ModifiedUtc = _dateTimeProvider.Now();
        await _storage.SaveChangesAsync(cancellationToken);

        return response;
    }

    /// <inheritdoc />
    public async Task<ServerResponse> UpdateAsync(
        ProductUpdateModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default,
        bool categoryMustExistValidation = true)
    {
        var response = new ServerResponse { EntityId = model.ProductId };
        storage ??= _dbFactory.Create();

        // dbModel is null when the product is missing or soft-deleted; the validator reports it.
        var dbModel = await storage.Products.FirstOrDefaultAsync(x =>
            x.DeletedUtc == null && x.ProductId == model.ProductId && x.TenantId == tenantId, cancellationToken);

        // The product itself is excluded, so it may keep its own friendly ID.
        if (await storage.Products.Where(x =>
                    x.TenantId == tenantId && x.DeletedUtc == null && x.FriendlyId == model.FriendlyId && x.ProductId != model.ProductId)
                .CountAsync(cancellationToken) > 0)
        {
            response.Errors.Add(CommonErrors.IdNotUnique);
            return response;
        }

        Data.Entities.Category category = null;
        if (categoryMustExistValidation && !string.IsNullOrEmpty(model.CategoryId))
        {
            // Deleted categories are loaded too, so the validator reports them as deleted.
            category = await storage.Categories.FirstOrDefaultAsync(
                x => x.TenantId == tenantId && x.CategoryId == model.CategoryId, cancellationToken);
        }

        var modelErrors = new ProductUpdateValidator(model, dbModel, categoryMustExistValidation, category).Run();
        if (modelErrors.Any())
        {
            return new ServerResponse { Errors = modelErrors };
        }

        // Writes custom field values and the product fields, then saves both sides.
        await ApplyUpdateAsync(model, dbModel, tenantId, dbBaseTransactionHandler, storage, cancellationToken);
        return response;
    }

    public Task<ServerResponse> UpdateAsync(
        ProductUpdateModel model,
        string tenantId,
        CancellationToken cancellationToken = default,
        bool categoryMustExistValidation = true)
    {
        // As with AddAsync, the scoped storage is passed so the writes join the PIM transaction
        // opened here.
        return InTransactionsAsync(model.ProductId, (handler, transaction) =>
            UpdateAsync(model, tenantId, handler, transaction, _storage, cancellationToken, categoryMustExistValidation), cancellationToken);
    }

    /// <summary>
    /// Validates the update against the given product, without the category check, and saves it
    /// with its custom field values.
    /// </summary>
    public async Task<ServerResponse> UpdateProductModelAsync(ProductUpdateModel model, Data.Entities.Product dbModel, string tenantId, CancellationToken cancellationToken = default)
    {
        // Validation runs before any transaction is opened, so invalid input opens none; the
        // caller's dbModel must be tracked by the scoped storage, the only one saved, for its
        // changes to persist.
        var modelErrors = new ProductUpdateValidator(model, dbModel, false, null).Run();
        if (modelErrors.Any())
        {
            return new ServerResponse { EntityId = model.ProductId, Errors = modelErrors };
        }

        // The lambda ignores the PIM transaction; the writes still run inside it because they go
        // through _storage.
        return await InTransactionsAsync(model.ProductId, async (handler, transaction) =>
        {
            await ApplyUpdateAsync(model, dbModel, tenantId, handler, _storage, cancellationToken);
            return new ServerResponse { EntityId = model.ProductId };
        }, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<DateTime?> GetLatestSyncDateAsync(string tenantId)
    {
        // Nullable MaxAsync gives null when the tenant has no live products or none of them has a
        // sync date.
        return await _storage.Products
            .Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
            .MaxAsync(x => x.SyncDateUtc);
    }

    private async Task ApplyUpdateAsync(ProductUpdateModel model, Data.Entities.Product dbModel, string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler, IPIMStorage storage, CancellationToken cancellationToken)
    {
        // Custom field values are written first in Update mode, through the caller's base handler,
        // then the entity fields are set.
        await _customFieldValueService.UpdateValuesForEntityAsync(model.CustomFieldValues, CrudMode.Update,
            model.ProductId, tenantId, dbBaseTransactionHandler, cancellationToken);

        dbModel.Name = model.Name;
        dbModel.FriendlyId = model.FriendlyId;
        dbModel.ExternalId = model.ExternalId;
        dbModel.Description = model.Description;
        dbModel.ModifiedUtc = _dateTimeProvider.Now();
        // The source always follows the model, while a non-system update keeps the stored sync
        // date, so the date records the last system sync.
        dbModel.DataEntrySource = model.DataEntrySource;
        dbModel.CategoryId = string.IsNullOrEmpty(model.CategoryId) ? null : model.CategoryId;

        // The sync date is overwritten only by system-sourced updates.
        if (model.DataEntrySource == DataEntrySource.System)
        {
            dbModel.SyncDateUtc = model.SyncDateUtc;
        }

        // Same order as AddAsync: base save first, then the PIM save of the given storage.
        await dbBaseTransactionHandler.SaveChangesAsync(cancellationToken);
        await storage.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Opens a base and a PIM transaction, runs the write and commits both; an exception rolls
    /// both back and is rethrown.
    /// </summary>
    private async Task<ServerResponse> InTransactionsAsync(string entityId,
        Func<IDbTransactionHandler, IDbContextTransaction, Task<ServerResponse>> write, CancellationToken cancellationToken)
    {
        var response = new ServerResponse { EntityId = entityId };
        // A new base handler per call; its BeginTransaction opens the base transaction below.
        var baseDbTransactionHandler = _instanceContractBaseCreator.CreateBaseDbTransactionHandler(true);
        IDbContextTransaction dbPIMContextTransaction = null;
        IDbContextTransaction dbBaseContextTransaction = null;

        try
        {
            // The base transaction opens first and commits first; the nested usings dispose the
            // PIM transaction and then the base one when the block ends.
            using (dbBaseContextTransaction = baseDbTransactionHandler.BeginTransaction())
            using (dbPIMContextTransaction = await _storage.BeginTransactionAsync())
            {
                // A write that returns validation errors has saved nothing, so the commits that
                // follow leave both databases unchanged and the errors are returned.
                response = await write(baseDbTransactionHandler, dbPIMContextTransaction);
                await dbBaseContextTransaction.CommitAsync(cancellationToken);
                await dbPIMContextTransaction.CommitAsync(cancellationToken);
            }
        }
        catch (Exception)
        {
            // Both transactions are rolled back when still open, then throw rethrows the original
            // exception with its stack trace.
            await dbBaseContextTransaction.RollbackIfOpenAsync();
            await dbPIMContextTransaction.RollbackIfOpenAsync();
            throw;
        }

        return response;
    }
}
