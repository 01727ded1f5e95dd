using Microsoft.EntityFrameworkCore;

namespace PelveTix.PIM.Core.Data
{
    /// <summary>Creates a PIM database context of its own, with the program's options.</summary>
    public class PIMDbFactory : ICustomDbFactory
    {
        private readonly DbContextOptions<PIMDatabaseManager> _options;

        public PIMDbFactory(DbContextOptions<PIMDatabaseManager> options)
        {
            _options = options;
        }

        public IPIMStorage Create() => new PIMDatabaseManager(_options);
    }
}
