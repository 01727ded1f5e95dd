/*
 * Handles tenant-scoped categories: adding, updating, soft deleting, unlinking a product, and
 * reading the latest sync date. Add and update each have two overloads. The short one opens a
 * transaction on the base database, through a handler from _instanceContractBaseCreator, and one
 * on _storage. It then calls the long overload and commits both, or rolls both back and rethrows
 * on any exception. The long overload does the uniqueness check, validation, custom field writes
 * and entity changes. It can also run inside a caller's transactions with the caller's handler and
 * storage. Deleted categories keep their row with DeletedUtc set, and the uniqueness checks ignore
 * them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.Category;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Models;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Types;

namespace PelveTix.PIM.Core.Services.Category;

public class CategoryService : ICategoryService
{
    private readonly IPIMStorage _storage;
    private readonly ICustomFieldValueService _customFieldValueService;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IInstanceContractBaseCreator _instanceContractBaseCreator;
    /// <summary>
    /// Used only when a long overload receives no storage.
    /// </summary>
    private ICustomDbFactory _dbFactory;

    public CategoryService(IPIMStorage storage, ICustomFieldValueService customFieldValueService, IDateTimeProvider dateTimeProvider, IDbTransactionHandler customDbTransactionHandler, IInstanceContractBaseCreator instanceContractBaseCreator, ICustomDbFactory dbFactory)
    {
        _storage = storage;
        _customFieldValueService = customFieldValueService;
        _dateTimeProvider = dateTimeProvider;
        _instanceContractBaseCreator = instanceContractBaseCreator;
        _dbFactory = dbFactory;
    }

    public async Task<ServerResponse> AddAsync(CategoryAddModel model, string tenantId, IDbTransactionHandler dbBaseTransactionHandler, IDbContextTransaction dbPIMContextTransaction, IPIMStorage storage = null, CancellationToken cancellationToken = default)
    {
        // EntityId is set before any check, so error responses also carry the requested category
        // id.
        var response = new ServerResponse { EntityId = model.CategoryId };

        // A caller that passes no storage gets a new instance from _dbFactory rather than the
        // shared _storage.
        if (storage == null)
            storage = _dbFactory.Create();

        // FriendlyId must be unique among the tenant's non-deleted categories; a friendly id held
        // only by a deleted category can be reused.
        var existingEntity = await storage.Categories
            .FirstOrDefaultAsync(x => x.TenantId == tenantId && x.DeletedUtc == null && x.FriendlyId == model.FriendlyId, cancellationToken);

        // This check runs before the validator, so a duplicate friendly id returns only
        // IdNotUnique, even if other fields are also invalid.
        if (existingEntity != null)
        {
            response.Errors.Add(CommonErrors.IdNotUnique);
            return response;
        }

        var errors = new CategoryAddValidator(model).Run();

        if (errors.Any())
        {
            response.Errors = errors;
            return response;
        }

        // CreatedUtc and ModifiedUtc come from two separate Now() calls, so they can differ by the
        // time between them.
        var newModel = new Core.Data.Entities.Category(tenantId)
        {
            CategoryId = model.CategoryId,
            FriendlyId = model.FriendlyId,
            ExternalId = model.ExternalId,
            Name = model.Name,
            Description = model.Description,
            DataEntrySource = model.DataEntrySource,
            CreatedUtc = _dateTimeProvider.Now(),
            ModifiedUtc = _dateTimeProvider.Now()
        };

        // Only system-entered categories record a sync date; others keep the entity's default,
        // which GetLatestSyncDateAsync then does not raise.
        if (model.DataEntrySource == DataEntrySource.System)
        {
            newModel.SyncDateUtc = model.SyncDateUtc;
        }

        // Custom field values go through the base-database handler, keyed by the category id, not
        // through the category storage.
        await _customFieldValueService.AddValuesForEntityAsync(
            model.CustomFieldValues,
            model.CategoryId,
            tenantId,
            dbBaseTransactionHandler,
            cancellationToken
        );

        // The base handler saves before the category storage. Neither save commits; the enclosing
        // transactions decide that.
        await storage.AddAsync(newModel, cancellationToken);
        await dbBaseTransactionHandler.SaveChangesAsync(cancellationToken);
        await storage.SaveChangesAsync(cancellationToken);

        return response;
    }

    public async Task<ServerResponse> AddAsync(CategoryAddModel model, string tenantId, CancellationToken cancellationToken = default)
    {
        var response = new ServerResponse { EntityId = model.CategoryId };

        var baseDbTransactionHandler = _instanceContractBaseCreator.CreateBaseDbTransactionHandler(true);
        IDbContextTransaction dbPIMContextTransaction = null!;
        IDbContextTransaction dbBaseContextTransaction = null!;

        try
        {
            // Both transactions are disposed when the blocks end; the base one is committed before
            // the PIM one.
            using (dbBaseContextTransaction = baseDbTransactionHandler.BeginTransaction())
            await using (dbPIMContextTransaction = await _storage.BeginTransactionAsync())
            {
                // Passing the shared _storage makes the inner writes part of the PIM transaction
                // opened above. A response with validation errors still leads to both commits, but
                // nothing was written.
                response = await AddAsync(model, tenantId, baseDbTransactionHandler, dbPIMContextTransaction, _storage, cancellationToken);

                await dbBaseContextTransaction.CommitAsync(cancellationToken);
                await dbPIMContextTransaction.CommitAsync(cancellationToken);
            }
        }
        catch (Exception)
        {
            // Both transactions are rolled back, and the original exception is rethrown with its
            // stack intact.
            await dbBaseContextTransaction.RollbackIfOpenAsync();
            await dbPIMContextTransaction.RollbackIfOpenAsync();
            throw;
        }

        return response;
    }

    public async Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default)
    {
        var response = new ServerResponse();

        // The lookup includes deleted categories, so deleting twice succeeds quietly instead of
        // reporting not found.
        var model = await _storage.Categories
            .FirstOrDefaultAsync(x => x.CategoryId == id && x.TenantId == tenantId, cancellationToken);

        if (model == null)
        {
            response.Errors.Add("Entity could not be found, or it might have been deleted");
            return response;
        }
        
        // An already deleted category returns an empty response, and its timestamps stay
        // unchanged.
        if (model.DeletedUtc != null)
            return response;

        // One timestamp is used for both fields so DeletedUtc and ModifiedUtc match exactly.
        var now = _dateTimeProvider.Now();
        model.DeletedUtc = now;
        model.ModifiedUtc = now;

        // This save runs with no explicit transaction and touches only category storage; custom
        // field values are left as they are.
        await _storage.SaveChangesAsync(cancellationToken);

        return response;
    }

    public async Task<ServerResponse> UpdateAsync(CategoryUpdateModel model, string tenantId, IDbTransactionHandler dbBaseTransactionHandler, IDbContextTransaction dbPIMContextTransaction, IPIMStorage storage = null, CancellationToken cancellationToken = default)
    {
        var response = new ServerResponse();

        if (storage == null) 
            storage = _dbFactory.Create();

        // Attempt to find category in database first
        var dbModel = await storage.Categories
            .FirstOrDefaultAsync(x => !x.DeletedUtc.HasValue && x.CategoryId == model.CategoryId && x.TenantId == tenantId, cancellationToken);

        // The category's own row is excluded, so keeping its current friendly id passes. Changing
        // to one held by another live category of the tenant fails.
        if (await storage.Categories.Where(x => x.TenantId == tenantId && x.DeletedUtc == null && x.FriendlyId == model.FriendlyId && x.CategoryId != model.CategoryId).CountAsync(cancellationToken) > 0)
        {
            response.Errors.Add(CommonErrors.IdNotUnique);
            return response;
        }

        // The validator gets the incoming model and the stored entity. The entity is null when no
        // live category has this id.
        var errors = new CategoryUpdateValidator(model, dbModel!).Run();

        if (errors.Any())
        {
            return new ServerResponse { Errors = errors };
        }

        // Upsert mode writes custom field values through the base handler before the category
        // fields change.
        await _customFieldValueService.UpdateValuesForEntityAsync(
            model.CustomFieldValues,
            CrudMode.Upsert,
            model.CategoryId,
            tenantId,
            dbBaseTransactionHandler,
            cancellationToken
        );

        // Every field is overwritten from the model, including DataEntrySource.
        dbModel!.Name = model.Name;
        dbModel.Description = model.Description;
        dbModel.FriendlyId = model.FriendlyId;
        dbModel.ExternalId = model.ExternalId;
        dbModel.ModifiedUtc = _dateTimeProvider.Now();
        dbModel.DataEntrySource = model.DataEntrySource;

        // A non-system update leaves the previously stored SyncDateUtc in place rather than
        // clearing it.
        if (model.DataEntrySource == DataEntrySource.System)
        {
            dbModel.SyncDateUtc = model.SyncDateUtc;
        }

        // Same save order as in add: base handler first, then category storage; commits belong to
        // the caller.
        await dbBaseTransactionHandler.SaveChangesAsync(cancellationToken);
        await storage.SaveChangesAsync(cancellationToken);
        return response;
    }

    public async Task<ServerResponse> UpdateAsync(CategoryUpdateModel model, string tenantId, CancellationToken cancellationToken = default)
    {
        var response = new ServerResponse();
        
        // Same two-transaction wrapper as the add overload, with the same commit order and
        // rollback.
        var baseDbTransactionHandler = _instanceContractBaseCreator.CreateBaseDbTransactionHandler(true);
        IDbContextTransaction dbPIMContextTransaction = null!;
        IDbContextTransaction dbBaseContextTransaction = null!;

        try
        {
            using (dbBaseContextTransaction = baseDbTransactionHandler.BeginTransaction())
            await using (dbPIMContextTransaction = await _storage.BeginTransactionAsync())
            {
                response = await UpdateAsync(model, tenantId, baseDbTransactionHandler, dbPIMContextTransaction, _storage, cancellationToken);

                await dbBaseContextTransaction.CommitAsync(cancellationToken);
                await dbPIMContextTransaction.CommitAsync(cancellationToken);
            }
        }
        catch (Exception)
        {
            await dbBaseContextTransaction.RollbackIfOpenAsync();
            await dbPIMContextTransaction.RollbackIfOpenAsync();
            throw;
        }

        return response;
    }

    public async Task<ServerResponse> DeleteProductAsync(string productId, string categoryId, string tenantId, CancellationToken cancellationToken = default)
    {
        var response = new ServerResponse();

        // The category lookup includes deleted categories, so a product can be unlinked from a
        // deleted one.
        var categoryModel = await _storage.Categories
            .FirstOrDefaultAsync(x => x.CategoryId == categoryId && x.TenantId == tenantId, cancellationToken);

        if (categoryModel == null)
        {
            response.Errors.Add("Entity could not be found, or it might have been deleted");
            return response;
        }

        // The product is searched for in the category's Products navigation collection.
        var productToRemove = categoryModel.Products.FirstOrDefault(x => x.ProductId == productId);

        if (productToRemove == null)
        {
            response.Errors.Add("Failed to remove product from category. Entity could not be found, or it might have been deleted");
            return response;
        }

        // Links entered by the system are refused and remain in place.
        if (productToRemove.DataEntrySource == DataEntrySource.System)
        {
            response.Errors.Add("Failed to remove product from category. Relation handled by ERP");
            return response;
        }

        // Only the link is removed; the product entity stays and gets a new ModifiedUtc, as does
        // the category.
        categoryModel.Products.Remove(productToRemove);
        productToRemove.ModifiedUtc = _dateTimeProvider.Now();
        categoryModel.ModifiedUtc = _dateTimeProvider.Now();
        await _storage.SaveChangesAsync(cancellationToken);

        return response;
    }

    public async Task<DateTime?> GetLatestSyncDateAsync(string tenantId)
    {
        // Takes the maximum nullable sync date among the tenant's live categories; it is null when
        // there are none or none has a date.
        return await _storage.Categories
            .Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
            .MaxAsync(x => x.SyncDateUtc);
    }
}
