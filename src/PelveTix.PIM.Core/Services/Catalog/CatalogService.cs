/*
 * Writes catalogs for one tenant through PIM storage: add, update, soft delete, unlinking
 * customers or product variants, and reading the latest sync date. Add and update first reject a
 * friendly id already used by another live catalog of the tenant, then run a validator, then write
 * custom field values through a base transaction handler and the catalog through storage, saving
 * and committing both inside one try block. Deletes set DeletedUtc instead of removing rows.
 * Expected problems are returned in ServerResponse.Errors, while exceptions during the
 * transactional writes are rethrown after rollback.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Models;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Types;

namespace PelveTix.PIM.Core.Services.Catalog;

public class CatalogService : ICatalogService
{
	private readonly IPIMStorage _storage;
	private readonly ICustomFieldValueService _customFieldValueService;
	private readonly IDateTimeProvider _dateTimeProvider;
	/// <summary>
	/// Supplies the transaction handler that Add and Update use for custom field value writes.
	/// </summary>
	private readonly IInstanceContractBaseCreator _instanceContractBaseCreator;

	public CatalogService(IPIMStorage storage, ICustomFieldValueService customFieldValueService, IDateTimeProvider dateTimeProvider, IDbTransactionHandler customDbTransactionHandler, IInstanceContractBaseCreator instanceContractBaseCreator)
	{
		_storage = storage;
		_customFieldValueService = customFieldValueService;
		_dateTimeProvider = dateTimeProvider;
		_instanceContractBaseCreator = instanceContractBaseCreator;
	}

	/// <summary>
	/// The response's EntityId is the caller-supplied CatalogId; a duplicate friendly id or any
	/// validator error is returned before anything is written.
	/// </summary>
	public async Task<ServerResponse> AddAsync(CatalogAddModel model, string tenantId, CancellationToken cancellationToken = default)
	{
		var result = new ServerResponse
		{
			EntityId = model.CatalogId
		};

		// Only live catalogs of the same tenant count, so the friendly id of a soft-deleted
		// catalog can be reused.
		var checkedForDuplicate = _storage.Catalogs.FirstOrDefault(x => x.TenantId == tenantId && x.DeletedUtc == null && x.FriendlyId == model.FriendlyId);
		if (checkedForDuplicate != null)
		{
			result.Errors.Add(CommonErrors.IdNotUnique);
			return result;
		}

		// checkedForDuplicate is always null here, because a match returned above.
		var validator = new CatalogAddValidator(model, checkedForDuplicate);
		var foundErrors = validator.Run();
		if (foundErrors.Any())
		{
			result.Errors = foundErrors;
			return result;
		}

		var newModel = new PelveTix.PIM.Core.Data.Entities.Catalog(tenantId)
		{
			Name = model.Name,
			Description = model.Description,
			CatalogId = model.CatalogId,
			FriendlyId = model.FriendlyId,
			ExportTemplateId = model.ExportTemplateId,
			ProductExportTemplateId = model.ProductExportTemplateId,
			CategoryExportTemplateId = model.CategoryExportTemplateId,
			CreatedUtc = _dateTimeProvider.Now(),
			ModifiedUtc = _dateTimeProvider.Now(),
			DataEntrySource = model.DataEntrySource
		};

		// SyncDateUtc is copied only for system-entered data; catalogs from other sources are
		// created without it.
		if (model.DataEntrySource == DataEntrySource.System)
		{
			newModel.SyncDateUtc = model.SyncDateUtc;
		}

		// Custom field values go through a second transaction handler, so the method holds two
		// transactions, one from that handler and one on PIM storage.
		var baseDbTransactionHandler = _instanceContractBaseCreator.CreateBaseDbTransactionHandler(true);
		// Declared outside the try so the catch block can reach whichever transaction was begun.
		IDbContextTransaction? dbContextTransaction = null;
		IDbContextTransaction? dbBaseContextTransaction = null;
		try
		{
			// The using declarations dispose both transactions when the try block ends, while the
			// chained assignments keep references in the outer variables for the catch.
			using var baseTransactionScope = dbBaseContextTransaction = baseDbTransactionHandler.BeginTransaction();
			using var pimTransactionScope = dbContextTransaction = await _storage.BeginTransactionAsync();

			// Custom field values are added under the caller's CatalogId, then the catalog is
			// tracked, and both contexts save before either transaction commits.
			await _customFieldValueService.AddValuesForEntityAsync(model.CustomFieldValues, model.CatalogId, tenantId, baseDbTransactionHandler, cancellationToken);
			_storage.Add(newModel);
			baseDbTransactionHandler.SaveChanges();
			await _storage.SaveChangesAsync(cancellationToken);
			await dbBaseContextTransaction.CommitAsync(cancellationToken);
			await dbContextTransaction.CommitAsync(cancellationToken);
		}
		catch (Exception)
		{
			// Only a transaction still open is rolled back. The exception is rethrown so the caller
			// sees the failure.
			await dbBaseContextTransaction.RollbackIfOpenAsync();
			await dbContextTransaction.RollbackIfOpenAsync();
			throw;
		}

		return result;
	}

	/// <summary>
	/// Soft-deletes a catalog; an unknown id gives an error, and an already deleted catalog returns
	/// success without changes, so repeating the call has no further effect.
	/// </summary>
	public async Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default)
	{
		var result = new ServerResponse();

		// This lookup does not filter on DeletedUtc, so a deleted catalog is found and treated as
		// already done rather than as missing.
		var dbModel = await _storage.Catalogs.FirstOrDefaultAsync(x => x.CatalogId == id && x.TenantId == tenantId);
		if (dbModel == null)
		{
			result.Errors.Add("Entity could not be found, or it might have been deleted");
			return result;
		}

		if (dbModel.DeletedUtc.HasValue)
			return result;
		// One time value is used for both fields so they match exactly.
		var now = _dateTimeProvider.Now();
		dbModel.DeletedUtc = now;
		dbModel.ModifiedUtc = now;

		await _storage.SaveChangesAsync(cancellationToken);

		return result;
	}

	/// <summary>
	/// Removes one customer's link to a catalog; the catalog lookup does not filter on DeletedUtc,
	/// so links of a soft-deleted catalog can also be removed.
	/// </summary>
	public async Task<ServerResponse> DeleteCustomerAsync(string customerId, string catalogId, string tenantId, CancellationToken cancellationToken = default)
	{
		var result = new ServerResponse();

		var dbModel = await _storage.Catalogs.FirstOrDefaultAsync(x => x.CatalogId == catalogId && x.TenantId == tenantId, cancellationToken);
		if (dbModel == null)
		{
			result.Errors.Add("Entity could not be found, or it might have been deleted");
			return result;
		}

		// The link is searched in the catalog's CustomersCatalogs navigation, so it is found only
		// if that collection has been loaded.
		var dbModelToRemove = dbModel.CustomersCatalogs.FirstOrDefault(x => x.CustomerId == customerId);
		if (dbModelToRemove == null)
		{
			result.Errors.Add("Failed to remove customer from catalog. Entity could not be found, or it might have been deleted");
			return result;
		}

		// Only the link is removed from the collection; the customer entity itself is not changed.
		dbModel.CustomersCatalogs.Remove(dbModelToRemove);
		await _storage.SaveChangesAsync(cancellationToken);

		return result;
	}

	/// <summary>
	/// Updates a live catalog's fields and custom field values using the same two-transaction
	/// pattern as AddAsync.
	/// </summary>
	public async Task<ServerResponse> UpdateAsync(CatalogUpdateModel model, string tenantId, CancellationToken cancellationToken = default)
	{
		var result = new ServerResponse();

		// Soft-deleted catalogs are excluded, so for them and for unknown ids dbModel is null and
		// is passed to the validator that way.
		var dbModel = await _storage.Catalogs.FirstOrDefaultAsync(x => !x.DeletedUtc.HasValue && x.CatalogId == model.CatalogId && x.TenantId == tenantId);

		// Counts other live catalogs of the tenant with the requested friendly id, leaving out the
		// catalog being updated; for example, updating catalog A with its own friendly id X gives
		// a count of 0 and passes.
		var countOfFriendlyId = await _storage.Catalogs.Where(x => x.TenantId == tenantId && x.DeletedUtc == null
														&& x.FriendlyId == model.FriendlyId && x.CatalogId != model.CatalogId).CountAsync(cancellationToken);
		if (countOfFriendlyId > 0)
		{
			result.Errors.Add(CommonErrors.IdNotUnique);
			return result;
		}

		var validator = new CatalogUpdateValidator(model, dbModel);
		var foundErrors = validator.Run();
		if (foundErrors.Any())
		{
			return new ServerResponse
			{
				Errors = foundErrors
			};
		}

		var baseDbTransactionHandler = _instanceContractBaseCreator.CreateBaseDbTransactionHandler(true);
		IDbContextTransaction? dbContextTransaction = null;
		IDbContextTransaction? dbBaseContextTransaction = null;
		try
		{
			using var baseTransactionScope = dbBaseContextTransaction = baseDbTransactionHandler.BeginTransaction();
			using var pimTransactionScope = dbContextTransaction = await _storage.BeginTransactionAsync();

			// Custom field values are updated in Update mode before the entity fields change,
			// inside both transactions.
			await _customFieldValueService.UpdateValuesForEntityAsync(model.CustomFieldValues, CrudMode.Update, model.CatalogId, tenantId, baseDbTransactionHandler, cancellationToken);

			dbModel.Name = model.Name;
			dbModel.FriendlyId = model.FriendlyId;
			dbModel.Description = model.Description;
			dbModel.ExportTemplateId = model.ExportTemplateId;
			dbModel.ProductExportTemplateId = model.ProductExportTemplateId;
			dbModel.CategoryExportTemplateId = model.CategoryExportTemplateId;
			dbModel.DataEntrySource = model.DataEntrySource;
			// ModifiedUtc is refreshed on every update, even when no field value changed.
			dbModel.ModifiedUtc = _dateTimeProvider.Now();

			// As in AddAsync, SyncDateUtc changes only for system-entered data; for other sources
			// the stored sync date is kept.
			if (model.DataEntrySource == DataEntrySource.System)
			{
				dbModel.SyncDateUtc = model.SyncDateUtc;
			}

			// Both contexts save before either transaction commits, the base one first.
			baseDbTransactionHandler.SaveChanges();
			await _storage.SaveChangesAsync(cancellationToken);
			await dbBaseContextTransaction.CommitAsync(cancellationToken);
			await dbContextTransaction.CommitAsync(cancellationToken);
		}
		catch (Exception)
		{
			await dbBaseContextTransaction.RollbackIfOpenAsync(cancellationToken);
			await dbContextTransaction.RollbackIfOpenAsync(cancellationToken);
			throw;
		}

		return result;
	}

	/// <summary>
	/// Removes a product variant from a catalog and refreshes ModifiedUtc on the variant, its
	/// product and that product's category.
	/// </summary>
	public async Task<ServerResponse> DeleteProductAsync(string productVariantId, string catalogId, string tenantId, CancellationToken cancellationToken = default)
	{
		var result = new ServerResponse();

		var dbModel = await _storage.Catalogs.FirstOrDefaultAsync(x => x.CatalogId == catalogId && x.TenantId == tenantId, cancellationToken);
		if (dbModel == null)
		{
			result.Errors.Add("Entity could not be found, or it might have been deleted");
			return result;
		}

		// As with customers, the link is found only if the CatalogProductVariants navigation has
		// been loaded.
		var dbModelToRemove = dbModel.CatalogProductVariants.FirstOrDefault(x => x.ProductVariantId == productVariantId);
		if (dbModelToRemove == null)
		{
			result.Errors.Add("Failed to remove product variant from catalog. Entity could not be found, or it might have been deleted");
			return result;
		}

		dbModel.CatalogProductVariants.Remove(dbModelToRemove);

		// The variant is looked up by id, with its product and the product's category loaded in
		// the same query so their timestamps can be set.
		var productVariant = _storage.ProductVariants.Include(productVariant => productVariant.Product)
													 .ThenInclude(product => product.Category)
													 .FirstOrDefault(productVariant => productVariant.ProductVariantId == productVariantId);

		// Each level is null-checked, so a missing variant, product or category only skips that
		// timestamp; the link removal is saved either way.
		if (productVariant is not null)
		{
			productVariant.ModifiedUtc = _dateTimeProvider.Now();

			if (productVariant.Product is not null)
			{
				productVariant.Product.ModifiedUtc = _dateTimeProvider.Now();

				if (productVariant.Product.Category is not null)
					productVariant.Product.Category.ModifiedUtc = _dateTimeProvider.Now();
			}

		}

		// One save writes the link removal and all timestamp changes together.
		await _storage.SaveChangesAsync(cancellationToken);

		return result;
	}

	/// <summary>
	/// Returns the largest SyncDateUtc among the tenant's live catalogs; because the selector is
	/// nullable, the result is null when there are no such catalogs or none has a sync date.
	/// </summary>
	public async Task<DateTime?> GetLatestSyncDateAsync(string tenantId)
	{
		return await _storage.Catalogs.Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
			.MaxAsync(x => x.SyncDateUtc);
	}
}
