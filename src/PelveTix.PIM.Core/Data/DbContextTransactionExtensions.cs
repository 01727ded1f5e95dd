using Microsoft.EntityFrameworkCore.Storage;

namespace PelveTix.PIM.Core.Data
{
    public static class DbContextTransactionExtensions
    {
        /// <summary>
        /// Rolls back a transaction that is still open. One that was never begun (null), or that a
        /// using block already disposed (and so rolled back), has no connection and is left alone.
        /// </summary>
        public static async Task RollbackIfOpenAsync(this IDbContextTransaction? transaction, CancellationToken cancellationToken = default)
        {
            if (transaction?.GetDbTransaction().Connection != null) await transaction.RollbackAsync(cancellationToken);
        }
    }
}
