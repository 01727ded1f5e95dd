/*
 * Declares tenant-scoped category operations returning ServerResponse: add, update, delete,
 * deletion of a product by id within a category, and a latest-sync-date query. Add and update each
 * come in two overloads: one standalone, and one that receives a transaction handler and an EF
 * Core context transaction from the caller, with an optional storage that defaults to null.
 */
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.Category;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Core.Services.Category;

public interface ICategoryService
{
    Task<ServerResponse> AddAsync(
        CategoryAddModel model,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// A call that passes only model and tenant id binds to the shorter overload above, since the
    /// transaction parameters here have no defaults.
    /// </summary>
    Task<ServerResponse> AddAsync(
        CategoryAddModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default
    );

    Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default);

    Task<ServerResponse> DeleteProductAsync(
        string productId,
        string categoryId,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    Task<DateTime?> GetLatestSyncDateAsync(string tenantId);

    Task<ServerResponse> UpdateAsync(
        CategoryUpdateModel model,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    Task<ServerResponse> UpdateAsync(
        CategoryUpdateModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default
    );
}

public interface CategoryValidationModel
{
    public string Name { get; set; }
    public string FriendlyId { get; set; }
}
