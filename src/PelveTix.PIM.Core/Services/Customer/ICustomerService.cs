/*
 * Declares customer operations: a tenant-scoped add, update, delete and latest-sync-date query,
 * plus anonymization. Add and update each have a second overload that takes caller-supplied
 * transaction objects and an optional storage.
 */
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Core.Services.Customer;

public interface ICustomerService
{
    Task<ServerResponse> AddAsync(
        CustomerAddModel model,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    Task<ServerResponse> AddAsync(
        CustomerAddModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Takes no tenant id and returns a plain Task rather than a ServerResponse, so callers get no
    /// per-call result object.
    /// </summary>
    Task AnonymizeItemsAsync(
        int itemShouldBeAnonymousAfterTheseDays,
        CancellationToken cancellationToken = default
    );

    Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default);

    Task<DateTime?> GetLatestSyncDateAsync(string tenantId);

    Task<ServerResponse> UpdateAsync(
        CustomerUpdateModel model,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    Task<ServerResponse> UpdateAsync(
        CustomerUpdateModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default
    );
}

/// <summary>
/// An interface in spite of its name, holding a settable Name and FriendlyId.
/// </summary>
public interface CustomerValidationModel
{
    public string Name { get; set; }
    public string FriendlyId { get; set; }
}
