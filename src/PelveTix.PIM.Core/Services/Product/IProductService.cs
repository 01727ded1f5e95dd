/*
 * Declares tenant-scoped product operations returning ServerResponse: add, update, delete,
 * deletion of a variant by product and variant id, a latest-sync-date query, and an update applied
 * to an already loaded entity. Add and update have standalone overloads and overloads that take
 * caller-supplied transaction objects, and all four accept a categoryMustExistValidation flag that
 * defaults to true.
 */
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Models.Product;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Core.Services.Product;

public interface IProductService
{
    /// <summary>
    /// The flag sits after the cancellation token, so a caller turning it off must either name it
    /// or pass a token positionally first.
    /// </summary>
    Task<ServerResponse> AddAsync(
        ProductAddModel model,
        string tenantId,
        CancellationToken cancellationToken = default,
        bool categoryMustExistValidation = true
    );

    Task<ServerResponse> AddAsync(
        ProductAddModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default,
        bool categoryMustExistValidation = true
    );

    Task<ServerResponse> DeleteAsync(string id, string tenantId, CancellationToken cancellationToken = default);

    Task<ServerResponse> DeleteProductVariantAsync(
        string productId,
        string variantId,
        string tenantId,
        CancellationToken cancellationToken = default
    );

    Task<DateTime?> GetLatestSyncDateAsync(string tenantId);

    Task<ServerResponse> UpdateAsync(
        ProductUpdateModel model,
        string tenantId,
        CancellationToken cancellationToken = default,
        bool categoryMustExistValidation = true
    );

    Task<ServerResponse> UpdateAsync(
        ProductUpdateModel model,
        string tenantId,
        IDbTransactionHandler dbBaseTransactionHandler,
        IDbContextTransaction dbPIMContextTransaction,
        IPIMStorage? storage = null,
        CancellationToken cancellationToken = default,
        bool categoryMustExistValidation = true
    );

    /// <summary>
    /// The entity type is qualified as Data.Entities.Product because, inside this namespace, the
    /// simple name Product resolves to the Services.Product namespace.
    /// </summary>
    Task<ServerResponse> UpdateProductModelAsync(
        ProductUpdateModel model,
        Data.Entities.Product dbModel,
        string tenantId,
        CancellationToken cancellationToken = default
    );
}

public interface ProductValidationModel
{
    public string Name { get; set; }
    public string FriendlyId { get; set; }
}
