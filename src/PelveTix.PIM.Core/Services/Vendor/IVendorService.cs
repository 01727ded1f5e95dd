/*
 * Declares tenant-scoped vendor operations returning ServerResponse: add, update, delete, deletion
 * of a variant by vendor and variant id, and a latest-sync-date query. Add and update each pair a
 * standalone overload with one that takes caller-supplied transaction objects and an optional
 * storage defaulting to null.
 */
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.Vendor;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Core.Services.Vendor;

public interface IVendorService
{
    Task<ServerResponse> AddAsync(VendorAddModel model, string tenantId, CancellationToken cancellationToken = default);

    Task<ServerResponse> AddAsync(
        VendorAddModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default
    );

    Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the vendor id first and the variant id second, both as strings, so swapped arguments
    /// still compile without error.
    /// </summary>
    Task<ServerResponse> DeleteProductVariantAsync(
        string vendorId,
        string variantId,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    Task<DateTime?> GetLatestSyncDateAsync(string tenantId);

    Task<ServerResponse> UpdateAsync(
        VendorUpdateModel model,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    Task<ServerResponse> UpdateAsync(
        VendorUpdateModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default
    );
}

/// <summary>
/// An interface, not a class, declaring a settable Name and FriendlyId.
/// </summary>
public interface VendorValidationModel
{
    public string Name { get; set; }
    public string FriendlyId { get; set; }
}
