/*
 * Adapts IPIMStorage to IDbTransactionHandler: transactions go through the underlying EF Core
 * context, and saves go straight to the storage.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using PelveTix.Shared.Core.Data;

namespace PelveTix.PIM.Core.Data
{
    /// <summary>Saves the PIM database inside its own transaction.</summary>
    public class PIMDbTransactionHandler : IDbTransactionHandler
    {
        private readonly IPIMStorage _storage;

        public PIMDbTransactionHandler(IPIMStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// The cast throws InvalidCastException unless the injected storage is a DbContext, as the
        /// registered PIMDatabaseManager is.
        /// </summary>
        public IDbContextTransaction BeginTransaction() => ((DbContext)_storage).Database.BeginTransaction();

        public int SaveChanges() => _storage.SaveChanges();

        public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => _storage.SaveChangesAsync(cancellationToken);
    }
}
