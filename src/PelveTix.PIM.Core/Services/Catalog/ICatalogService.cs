/*
 * Declares tenant-scoped catalog operations: add, update, delete, deletion by customer id or
 * product-variant id within a catalog, and a latest-sync-date query. Each mutating call takes the
 * tenant id and an optional cancellation token, and reports its outcome as a ServerResponse rather
 * than a bare value.
 */
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Core.Services.Catalog;

public interface ICatalogService
{
    Task<ServerResponse> AddAsync(
        CatalogAddModel model,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default);

    Task<ServerResponse> DeleteCustomerAsync(
        string customerId,
        string catalogId,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Removes a product variant from a catalog, not the variant itself.
    /// </summary>
    Task<ServerResponse> DeleteProductAsync(
        string productVariantId,
        string catalogId,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Returns a nullable DateTime and, unlike the other members, takes no cancellation token.
    /// </summary>
    Task<DateTime?> GetLatestSyncDateAsync(string tenantId);

    Task<ServerResponse> UpdateAsync(
        CatalogUpdateModel model,
        string tenantId,
        CancellationToken cancellationToken = default
    );
}

/// <summary>
/// An interface despite its name, declaring only a settable Name and FriendlyId.
/// </summary>
public interface CatalogValidationModel
{
    public string Name { get; set; }
    public string FriendlyId { get; set; }
}
