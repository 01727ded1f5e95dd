/*
 * Creates, updates, soft-deletes and queries product variants for a tenant, keeping each variant
 * row in step with its custom field values. Add and update each come in two forms: the long form
 * runs the checks and writes inside transactions the caller owns, and the short form opens one
 * transaction on a new base handler and one on the injected storage, calls the long form, then
 * commits both. Checks run in a fixed order: friendly ID uniqueness, then the product lookup, then
 * the rule validator. Custom field values and entity changes are written only after all checks
 * pass. Deleted rows stay in the table with DeletedUtc set, and the uniqueness checks and the sync
 * date query leave them out.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Core.Services.ProductVariant.ValidationRules;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Models;
using PelveTix.Shared.Core.Services;

namespace PelveTix.PIM.Core.Services.ProductVariant;

public class ProductVariantService : IProductVariantService
{
    private readonly IPIMStorage _storage;
    private readonly ICustomFieldValueService _customFieldValueService;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IInstanceContractBaseCreator _instanceContractBaseCreator;
    /// <summary>
    /// Supplies a new storage when a caller of a long add or update form passes none.
    /// </summary>
    private ICustomDbFactory _dbFactory;

    public ProductVariantService
    (
        IPIMStorage storage,
        ICustomFieldValueService customFieldValueService,
        IDateTimeProvider dateTimeProvider,
        IDbTransactionHandler customDbTransactionHandler,
        IInstanceContractBaseCreator instanceContractBaseCreator,
        ICustomDbFactory dbFactory
    )
    {
        _storage = storage;
        _customFieldValueService = customFieldValueService;
        _dateTimeProvider = dateTimeProvider;
        _instanceContractBaseCreator = instanceContractBaseCreator;
        _dbFactory = dbFactory;
    }

    /// <inheritdoc />
    public async Task<ServerResponse> AddAsync(
        ProductVariantAddModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage storage = null,
        CancellationToken cancellationToken = default,
        bool productMustExistValidation = true)
    {
        // EntityId is filled first, so the caller gets the requested variant ID back even when the
        // uniqueness check or the validator rejects the model.
        var response = new ServerResponse
        {
            EntityId = model.ProductVariantId
        };

        // With no storage passed in, the method works on a new storage from the factory rather
        // than on the injected one.
        storage ??= _dbFactory.Create();

        // Friendly IDs must be unique among the tenant's live variants; a soft-deleted variant
        // with the same friendly ID does not block the add.
        if (
            await storage.ProductVariants.FirstOrDefaultAsync(x =>
                x.TenantId == tenantId && x.DeletedUtc == null && x.FriendlyId == model.FriendlyId,
                cancellationToken: cancellationToken) != null)
        {
            response.Errors.Add(CommonErrors.IdNotUnique);
            return response;
        }

        Data.Entities.Product product = null;
        // When the flag is false, product stays null and the validator is told to skip the product
        // check. This lookup filters out soft-deleted products, so ProductValidator reports a
        // deleted product as missing.
        if (productMustExistValidation)
        {
            product = await storage.Products.FirstOrDefaultAsync(
                x => x.TenantId == tenantId && x.DeletedUtc == null && x.ProductId == model.ProductId);
        }

        var modelErrors = new ProductVariantAddValidator(model, productMustExistValidation, product).Run();

        if (modelErrors.Any())
        {
            response.Errors = modelErrors;
            return response;
        }

        var newModel = new Data.Entities.ProductVariant(tenantId)
        {
            CreatedUtc = _dateTimeProvider.Now(),
            ProductVariantId = model.ProductVariantId,
            Name = model.Name,
            FriendlyId = model.FriendlyId,
            ExternalId = model.ExternalId,
            Description = model.Description,
            ModifiedUtc = _dateTimeProvider.Now(),
            DataEntrySource = model.DataEntrySource,
            ProductId = model.ProductId,
        };

        // Only system-sourced entries take the sync date from the model; for any other source the
        // model's sync date is ignored.
        if (model.DataEntrySource == DataEntrySource.System)
        {
            newModel.SyncDateUtc = model.SyncDateUtc;
        }

        // Custom field values are staged on the base transaction handler rather than on storage,
        // before the variant entity is added.
        await _customFieldValueService.AddValuesForEntityAsync(
            model.CustomFieldValues, model.ProductVariantId, tenantId,
            dbBaseTransactionHandler, cancellationToken);

        await storage.AddAsync(newModel, cancellationToken);
        // The base handler saves before the PIM storage. In the short form both saves happen
        // inside open transactions, so nothing is final until the commits there.
        await dbBaseTransactionHandler.SaveChangesAsync(cancellationToken);
        await storage.SaveChangesAsync(cancellationToken);

        return response;
    }

    public async Task<ServerResponse> AddAsync(
        ProductVariantAddModel model,
        string tenantId,
        CancellationToken cancellationToken = default,
        bool productMustExistValidation = true)
    {
        var response = new ServerResponse { EntityId = model.ProductVariantId };

        // A new base handler is created on each call; it carries the custom field writes made by
        // the long form.
        var baseDbTransactionHandler = _instanceContractBaseCreator.CreateBaseDbTransactionHandler(true);
        IDbContextTransaction dbPIMContextTransaction = null;
        IDbContextTransaction dbBaseContextTransaction = null;

        try
        {
            // The base transaction opens first and commits first. Validation failures come back as
            // an ordinary response, so both commits still run, with nothing saved.
            using (dbBaseContextTransaction = baseDbTransactionHandler.BeginTransaction())
            using (dbPIMContextTransaction = await _storage.BeginTransactionAsync())
            {
                response = await AddAsync(model, tenantId, baseDbTransactionHandler, dbPIMContextTransaction, _storage,
                    cancellationToken, productMustExistValidation);

                await dbBaseContextTransaction.CommitAsync(cancellationToken);
                await dbPIMContextTransaction.CommitAsync(cancellationToken);
            }
        }
        catch (Exception)
        {
            // Any exception, whether from the checks, the writes or the commits, rolls back
            // whichever transaction is still open and is rethrown to the caller.
            await dbBaseContextTransaction.RollbackIfOpenAsync();
            await dbPIMContextTransaction.RollbackIfOpenAsync();
            throw;
        }

        return response;
    }

    /// <inheritdoc />
    public async Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default)
    {
        var response = new ServerResponse();

        // The lookup does not filter on DeletedUtc, so an already deleted variant is found and
        // handled below instead of being reported as missing.
        var entity = await _storage.ProductVariants.FirstOrDefaultAsync(x =>
            x.ProductVariantId == id && x.TenantId == tenantId, cancellationToken: cancellationToken);

        if (entity == null)
        {
            response.Errors.Add("Entity could not be found, or it might have been deleted");
            return response;
        }

        // Deleting a variant twice returns success with no errors and keeps the first delete time.
        if (entity.DeletedUtc != null) return response;

        // One timestamp feeds both fields, so the delete time and the last-modified time match
        // exactly.
        var deleteDate = _dateTimeProvider.Now();

        entity.DeletedUtc = deleteDate;
        entity.ModifiedUtc = deleteDate;

        await _storage.SaveChangesAsync(cancellationToken);

        return response;
    }

    /// <inheritdoc />
    public async Task<ServerResponse> UpdateAsync(
        ProductVariantUpdateModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage storage = null,
        CancellationToken cancellationToken = default,
        bool productMustExistValidation = true)
    {
        var response = new ServerResponse
        {
            EntityId = model.ProductVariantId
        };
        storage ??= _dbFactory.Create();
        // dbModel is null when the variant is missing or deleted. It goes to the validator as it
        // is and is only written to after validation passes.
        var dbModel = await storage.ProductVariants.FirstOrDefaultAsync(x =>
            x.DeletedUtc == null && x.ProductVariantId == model.ProductVariantId && x.TenantId == tenantId,
            cancellationToken);

        // The variant being updated is excluded from this check, so saving it with its own
        // unchanged friendly ID is allowed.
        if (await storage.ProductVariants.Where(x =>
                x.TenantId == tenantId && x.DeletedUtc == null && x.FriendlyId == model.FriendlyId &&
                x.ProductVariantId != model.ProductVariantId)
            .CountAsync(cancellationToken: cancellationToken) > 0)
        {
            response.Errors.Add(CommonErrors.IdNotUnique);
            return response;
        }

        Data.Entities.Product product = null;
        if (productMustExistValidation)
        {
            // Unlike the add path, this lookup keeps soft-deleted products, so ProductValidator
            // reports a deleted product rather than a missing one.
            product = await storage.Products.FirstOrDefaultAsync(
                x => x.TenantId == tenantId && x.ProductId == model.ProductId, cancellationToken);
        }

        var modelErrors = new ProductVariantUpdateValidator(model, dbModel, productMustExistValidation, product).Run();

        if (modelErrors.Any())
        {
            // This error response has no EntityId, unlike the uniqueness failure above.
            return new ServerResponse { Errors = modelErrors };
        }

        await _customFieldValueService.UpdateValuesForEntityAsync(model.CustomFieldValues,
            Shared.Core.Types.CrudMode.Update,
            model.ProductVariantId, tenantId, dbBaseTransactionHandler, cancellationToken);

        // CreatedUtc keeps its stored value; every other editable field is overwritten from the
        // model, null values included.
        dbModel.Name = model.Name;
        dbModel.FriendlyId = model.FriendlyId;
        dbModel.ExternalId = model.ExternalId;
        dbModel.Description = model.Description;
        dbModel.ModifiedUtc = _dateTimeProvider.Now();
        dbModel.DataEntrySource = model.DataEntrySource;
        dbModel.ProductId = model.ProductId;

        if (model.DataEntrySource == DataEntrySource.System)
        {
            dbModel.SyncDateUtc = model.SyncDateUtc;
        }

        await dbBaseTransactionHandler.SaveChangesAsync(cancellationToken);
        await storage.SaveChangesAsync(cancellationToken);

        return response;
    }

    public async Task<ServerResponse> UpdateAsync(
        ProductVariantUpdateModel model,
        string tenantId,
        CancellationToken cancellationToken = default,
        bool productMustExistValidation = true)
    {
        // This value is replaced by the long form's response, so EntityId is set only when that
        // form sets it.
        var response = new ServerResponse();

        var baseDbTransactionHandler = _instanceContractBaseCreator.CreateBaseDbTransactionHandler(true);
        IDbContextTransaction dbPIMContextTransaction = null;
        IDbContextTransaction dbBaseContextTransaction = null;

        try
        {
            // Same transaction pattern as the short add: the base transaction opens and commits
            // first, the PIM one second, and both roll back on exception.
            using (dbBaseContextTransaction = baseDbTransactionHandler.BeginTransaction())
            using (dbPIMContextTransaction = await _storage.BeginTransactionAsync())
            {
                response = await UpdateAsync(model, tenantId, baseDbTransactionHandler, dbPIMContextTransaction,
                    _storage, cancellationToken, productMustExistValidation);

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

    /// <inheritdoc />
    public async Task<DateTime?> GetLatestSyncDateAsync(string tenantId)
    {
        // Soft-deleted variants are ignored. Because the selector is nullable, the result is null
        // when there are no rows or every sync date is null.
        return await _storage.ProductVariants
            .Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
            .MaxAsync(x => x.SyncDateUtc);
    }
}
