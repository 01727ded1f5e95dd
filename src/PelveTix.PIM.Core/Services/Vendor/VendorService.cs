/*
 * Keeps tenant-scoped vendor records in the PIM storage: it adds, updates and soft-deletes
 * vendors, removes a vendor's product variant link, and reads the latest sync date. Add and update
 * each come as a pair. The outer overload opens a transaction on a base transaction handler and
 * one on the PIM storage, then calls the inner overload and commits. The inner overload checks
 * FriendlyId uniqueness, runs the rule validator, writes the vendor and its address, and saves the
 * base handler before the storage. Validation failures come back in ServerResponse.Errors, while
 * exceptions roll back any open transaction and are rethrown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.Vendor;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Models;
using PelveTix.Shared.Core.Types;
using PelveTix.Shared.Core;

namespace PelveTix.PIM.Core.Services.Vendor
{
    /// <summary>
    /// Vendor records, always scoped by TenantId. Deletion is soft via DeletedUtc, so the live
    /// vendors are the rows where DeletedUtc is null.
    /// </summary>
    public class VendorService : IVendorService
    {
        private readonly IPIMStorage _storage;
        private readonly ICustomFieldValueService _customFieldValueService;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IInstanceContractBaseCreator _instanceContractBaseCreator;
        private readonly SharedIdHelper _idHelper;
        /// <summary>
        /// The inner add and update overloads get a storage from this factory only when the caller
        /// passes none. The other methods use _storage.
        /// </summary>
        private ICustomDbFactory _dbFactory;

        public VendorService(IPIMStorage storage, ICustomFieldValueService customFieldValueService,
           IDateTimeProvider dateTimeProvider, IDbTransactionHandler customDbTransactionHandler, 
           IInstanceContractBaseCreator instanceContractBaseCreator, SharedIdHelper idHelper, ICustomDbFactory dbFactory)
        {
            _storage = storage;
            _customFieldValueService = customFieldValueService;
            _dateTimeProvider = dateTimeProvider;
            _instanceContractBaseCreator = instanceContractBaseCreator;
            _idHelper = idHelper;
            _dbFactory = dbFactory;
        }

        /// <summary>
        /// Add the item, this implementation is all the transactions within same db context
        /// </summary>
        public async Task<ServerResponse> AddAsync(VendorAddModel model, string tenantId, IDbTransactionHandler dbBaseTransactionHandler,
            IDbContextTransaction dbPIMContextTransaction, IPIMStorage? storage = null, CancellationToken cancellationToken = default)
        {
            // EntityId is set before any check, so error responses from add also carry the
            // caller's VendorId.
            var response = new ServerResponse
            {
                EntityId = model.VendorId
            };

            if (storage == null)
            {
                // The outer overload passes _storage, the storage it began the PIM transaction on,
                // so this branch runs only for other callers.
                storage = _dbFactory.Create();
            }

            // FriendlyId must be unique only among live vendors of the same tenant, so a
            // soft-deleted vendor's FriendlyId can be reused. This check runs before field
            // validation, so a duplicate is reported alone.
            if (await storage.Vendors
                    .FirstOrDefaultAsync(x => x.TenantId == tenantId && x.DeletedUtc == null && x.FriendlyId == model.FriendlyId, cancellationToken) != null)
            {
                response.Errors.Add(CommonErrors.IdNotUnique);
                return response;
            }

            // RequiredFields and NameValidator each report an empty name, so a vendor with an
            // empty name can get both "Name is required" and the min-length message.
            var errors = new VendorAddValidator(model).Run();
            if (errors.Any())
            {
                // The validator's list replaces the Errors collection, and EntityId stays set to
                // the caller's VendorId.
                response.Errors = errors;
                return response;
            }

            // CreatedUtc and ModifiedUtc each call Now() on their own, so they can differ by the
            // time between the two calls.
            var newModel = new Data.Entities.Vendor(tenantId)
            {
                VendorId = model.VendorId,
                Name = model.Name,
                FriendlyId = model.FriendlyId,
                ExternalId = model.ExternalId,
                Description = model.Description,
                DataEntrySource = model.DataEntrySource,
                OrganizationNumber = model.OrganizationNumber,
                CreatedUtc = _dateTimeProvider.Now(),
                ModifiedUtc = _dateTimeProvider.Now(),
                GLN = model.GLN,
            };

            // The address id is generated here, while the vendor id comes from the caller. The
            // address name mirrors the vendor name.
            var address = new Data.Entities.Address(tenantId)
            {
                Id = _idHelper.GenerateUniqueMigrationSafeId<PIMIdDefinition.Address>(tenantId, "PIM"),
                Street = model.Address.Street,
                PostalCode = model.Address.PostalCode,
                City = model.Address.City,
                CountryCode = model.Address.CountryCode,
                EmailAddress = model.Address.EmailAddress,
                PhoneNumber = model.Address.PhoneNumber,
                Name = model.Name,
                CreatedUtc = _dateTimeProvider.Now(),
                ModifiedUtc = _dateTimeProvider.Now()
            };

            // The address is linked through the navigation property, and both rows are also added
            // to the storage explicitly below.
            newModel.Address = address;
            // SyncDateUtc is copied only for System-sourced vendors. Otherwise this method leaves
            // it unset.
            if (model.DataEntrySource == DataEntrySource.System)
            {
                newModel.SyncDateUtc = model.SyncDateUtc;
            }

            await storage.AddAsync(address, cancellationToken);
            await storage.AddAsync(newModel, cancellationToken);

            // The base handler is saved first, then the PIM storage. When called from the outer
            // overload, both saves stay inside open transactions until it commits them.
            await dbBaseTransactionHandler.SaveChangesAsync(cancellationToken);
            await storage.SaveChangesAsync(cancellationToken);

            return response;
        }

        /// <summary>
        /// Wraps the inner AddAsync in two transactions, one on a base transaction handler and one
        /// on _storage, and returns the inner response unchanged.
        /// </summary>
        public async Task<ServerResponse> AddAsync(VendorAddModel model, string tenantId, CancellationToken cancellationToken = default)
        {
            var response = new ServerResponse
            {
                EntityId = model.VendorId
            };
            // Both transactions are declared outside the using blocks so the catch can roll them
            // back.
            IDbContextTransaction dbPIMContextTransaction = null!;
            IDbContextTransaction dbBaseContextTransaction = null!;
            // One handler is created per call and handed down, so the base writes and the base
            // save in the inner overload run on the transaction begun on it.
            var dbBaseTransactionHandler = _instanceContractBaseCreator.CreateBaseDbTransactionHandler(true);
            try
            {
                using (dbBaseContextTransaction = dbBaseTransactionHandler.BeginTransaction())
                {
                    using (dbPIMContextTransaction = await _storage.BeginTransactionAsync())
                    {
                        response = await AddAsync(model, tenantId, dbBaseTransactionHandler, dbPIMContextTransaction, _storage, cancellationToken);
                        // The commits also run when the inner call returned validation errors. In
                        // that case the inner call saved nothing, so there is nothing to commit.
                        await dbBaseContextTransaction.CommitAsync(cancellationToken);
                        await dbPIMContextTransaction.CommitAsync(cancellationToken);
                    }
                }
            }
            catch (Exception)
            {
                // Each transaction is rolled back only if it is still open, and the original
                // exception is rethrown to the caller.
                await dbBaseContextTransaction.RollbackIfOpenAsync();
                await dbPIMContextTransaction.RollbackIfOpenAsync();
                throw;
            }

            return response;
        }

        /// <summary>
        /// Soft delete. The lookup ignores DeletedUtc: an already deleted vendor gives a response
        /// without errors and without EntityId. A missing id or another tenant's id gives the
        /// error.
        /// </summary>
        public async Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default)
        {
            var response = new ServerResponse();
            var dbModel = await _storage.Vendors
                .FirstOrDefaultAsync(x => x.VendorId == id && x.TenantId == tenantId, cancellationToken);

            if (dbModel == null)
            {
                response.Errors.Add("Entity could not be found, or it might have been deleted");
                return response;
            }

            if (dbModel.DeletedUtc != null)
            {
                return response;
            }

            // One timestamp is used for both fields, so DeletedUtc equals ModifiedUtc on a deleted
            // vendor.
            var now = _dateTimeProvider.Now();
            dbModel.DeletedUtc = now;
            dbModel.ModifiedUtc = now;
            // Saved directly on _storage, without a transaction of its own.
            await _storage.SaveChangesAsync(cancellationToken);
            // EntityId is set only after the save succeeds, which tells a real deletion apart from
            // the already-deleted case.
            response.EntityId = id;
            return response;
        }

        /// <summary>
        /// Same contract as the transactional AddAsync. Only live vendors are found; for a
        /// deleted or unknown id, dbModel is null when handed to the validator.
        /// </summary>
        public async Task<ServerResponse> UpdateAsync(VendorUpdateModel model, string tenantId, IDbTransactionHandler dbBaseTransactionHandler,
                            IDbContextTransaction dbPIMContextTransaction, IPIMStorage? storage = null, CancellationToken cancellationToken = default)
        {
            // Unlike AddAsync, an update response never carries EntityId, whether it succeeds or
            // fails.
            var response = new ServerResponse();
            if (storage == null)
            {
                storage = _dbFactory.Create();
            }

            // The vendor is read before the uniqueness check but is first used by the validator
            // after it.
            var dbModel = await storage.Vendors.FirstOrDefaultAsync(x => x.DeletedUtc == null
                    && x.VendorId == model.VendorId && x.TenantId == tenantId, cancellationToken);

            // Excluding the vendor itself lets an update keep its own FriendlyId.
            if (await storage.Vendors.Where(x => x.TenantId == tenantId
                    && x.DeletedUtc == null && x.FriendlyId == model.FriendlyId && x.VendorId != model.VendorId).CountAsync(cancellationToken) > 0)
            {
                // Example: vendor A saving its own FriendlyId "V1" passes, but if live vendor B of
                // the same tenant already has "V1", A gets IdNotUnique.
                response.Errors.Add(CommonErrors.IdNotUnique);
                return response;
            }

            // The validator gets the stored vendor along with the model, and the model's
            // ModifiedUtcDate goes to the edit rule.
            var errors = new VendorUpdateValidator(model, dbModel).Run();

            if (errors.Any())
            {
                // A fresh response is returned here. It matches filling response, because nothing
                // has been added to response yet.
                return new ServerResponse
                {
                    Errors = errors
                };
            }

            // Custom field values are written through the base transaction handler, before the
            // vendor fields change.
            await _customFieldValueService.UpdateValuesForEntityAsync(model.CustomFieldValues, CrudMode.Update, model.VendorId, tenantId, dbBaseTransactionHandler, cancellationToken);

            // A vendor without an address gets one, saved at once so the row exists before it is
            // linked.
            var address = dbModel.Address;
            // Example: a vendor stored without an address gets a new address with a generated id,
            // and its fields are then filled from the model below.
            if (address == null)
            {
                address = new Data.Entities.Address(tenantId)
                {
                    Id = _idHelper.GenerateUniqueMigrationSafeId<PIMIdDefinition.Address>(tenantId, "PIM")
                };
                // The add uses CancellationToken.None, while the save that follows honors the
                // caller's token.
                await storage.AddAsync(address, CancellationToken.None);
                // This extra save sits inside the PIM transaction when called through the outer
                // overload, so a later failure rolls the new address back too.
                await storage.SaveChangesAsync(cancellationToken);
                dbModel.Address = address;
                // Both the navigation property and the foreign key are set, so the link holds
                // whether the storage reads one or the other.
                dbModel.AddressId = address.Id;
            }

            // Every field is overwritten from the model, so a null in the model clears the stored
            // value rather than keeping it.
            dbModel.Name = model.Name;
            dbModel.FriendlyId = model.FriendlyId;
            dbModel.ExternalId = model.ExternalId;
            dbModel.Description = model.Description;
            dbModel.ModifiedUtc = _dateTimeProvider.Now();
            dbModel.DataEntrySource = model.DataEntrySource;
            dbModel.OrganizationNumber = model.OrganizationNumber;
            dbModel.GLN = model.GLN;

            address.Street = model.Address.Street;
            address.City = model.Address.City;
            address.PostalCode = model.Address.PostalCode;
            address.EmailAddress = model.Address.EmailAddress;
            address.CountryCode = model.Address.CountryCode;
            address.ModifiedUtc = _dateTimeProvider.Now();
            // Keeps the address name equal to the vendor name, as in AddAsync.
            address.Name = model.Name;
            address.PhoneNumber = model.Address.PhoneNumber;
            // AddressId is set again here; for a vendor that already had an address, the value is
            // unchanged.
            dbModel.AddressId = address.Id;
            // Unlike in AddAsync, a non-System update keeps the stored SyncDateUtc instead of
            // leaving it unset.
            if (model.DataEntrySource == DataEntrySource.System)
            {
                dbModel.SyncDateUtc = model.SyncDateUtc;
            }

            // The order matches AddAsync: base first, then PIM storage.
            await dbBaseTransactionHandler.SaveChangesAsync(cancellationToken);
            await storage.SaveChangesAsync(cancellationToken);

            return response;
        }

        /// <summary>
        /// Mirrors the transactional AddAsync: one new base handler, a transaction on _storage,
        /// commit base then PIM, and roll back whatever is open on an exception.
        /// </summary>
        public async Task<ServerResponse> UpdateAsync(VendorUpdateModel model, string tenantId, CancellationToken cancellationToken = default)
        {
            var response = new ServerResponse();
            IDbContextTransaction dbPIMContextTransaction = null!;
            IDbContextTransaction dbBaseContextTransaction = null!;
            var dbBaseTransactionHandler = _instanceContractBaseCreator.CreateBaseDbTransactionHandler(true);
            try
            {
                using (dbBaseContextTransaction = dbBaseTransactionHandler.BeginTransaction())
                {
                    using (dbPIMContextTransaction = await _storage.BeginTransactionAsync())
                    {
                        response = await UpdateAsync(model, tenantId, dbBaseTransactionHandler, dbPIMContextTransaction,
                            _storage, cancellationToken);
                        await dbBaseContextTransaction.CommitAsync(cancellationToken);
                        await dbPIMContextTransaction.CommitAsync(cancellationToken);
                    }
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

        /// <summary>
        /// Removes the link between the vendor and the variant; neither row is deleted. The vendor
        /// gets a new ModifiedUtc.
        /// </summary>
        public async Task<ServerResponse> DeleteProductVariantAsync(string vendorId, string variantId, string tenantId, CancellationToken cancellationToken = default)
        {
            // The lookup ignores DeletedUtc, so links of a soft-deleted vendor can still be
            // removed.
            var response = new ServerResponse();
            var dbModel = await _storage.Vendors
                .FirstOrDefaultAsync(x => x.VendorId == vendorId && x.TenantId == tenantId, cancellationToken);

            if (dbModel == null)
            {
                response.Errors.Add("Entity could not be found, or it might have been deleted");
                return response;
            }

            // Only the first link with the given variant id is removed.
            var link = dbModel.VendorProductVariants.FirstOrDefault(x => x.ProductVariantId == variantId);
            if (link == null)
            {
                response.Errors.Add("Failed to remove product variant from vendor. Entity could not be found, or it might have been deleted");
                return response;
            }

            dbModel.VendorProductVariants.Remove(link);
            // Only the vendor's ModifiedUtc changes; the variant's timestamps are not touched
            // here.
            dbModel.ModifiedUtc = _dateTimeProvider.Now();
            await _storage.SaveChangesAsync(cancellationToken);
            response.EntityId = vendorId;
            return response;
        }

        /// <summary>
        /// Takes no cancellation token, so the query cannot be cancelled by the caller.
        /// </summary>
        public async Task<DateTime?> GetLatestSyncDateAsync(string tenantId)
        {
            // The max over the nullable SyncDateUtc ignores nulls. It gives null when the tenant
            // has no live vendor with a sync date.
            return await _storage.Vendors.Where(x => x.TenantId == tenantId && x.DeletedUtc == null)
                .MaxAsync(x => x.SyncDateUtc);
        }
    }
}
