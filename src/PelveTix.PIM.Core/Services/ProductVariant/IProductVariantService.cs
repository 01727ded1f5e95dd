/*
 * Declares tenant-scoped product-variant operations returning ServerResponse: add, update, delete
 * and a latest-sync-date query. Add and update each have a standalone overload and one that
 * receives a transaction handler, an EF Core context transaction and optional storage from the
 * caller.
 */
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Core.Services.ProductVariant;

public interface IProductVariantService
{
    /// <summary>
    /// productMustExistValidation defaults to true and follows the cancellation token, so disabling
    /// it needs a named argument or an explicit token.
    /// </summary>
    Task<ServerResponse> AddAsync(
        ProductVariantAddModel model,
        string tenantId,
        CancellationToken cancellationToken = default,
        bool productMustExistValidation = true
    );

    Task<ServerResponse> AddAsync(
        ProductVariantAddModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default,
        bool productMustExistValidation = true
    );

    Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default);

    Task<DateTime?> GetLatestSyncDateAsync(string tenantId);

    Task<ServerResponse> UpdateAsync(
        ProductVariantUpdateModel model,
        string tenantId,
        CancellationToken cancellationToken = default,
        bool productMustExistValidation = true
    );

    Task<ServerResponse> UpdateAsync(
        ProductVariantUpdateModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default,
        bool productMustExistValidation = true
    );
}

/// <summary>
/// Declared as an interface with only a settable Name and FriendlyId.
/// </summary>
public interface ProductVariantValidationModel
{
    public string Name { get; set; }
    public string FriendlyId { get; set; }
}
