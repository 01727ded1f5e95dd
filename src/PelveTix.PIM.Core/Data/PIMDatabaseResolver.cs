/*
 * Registers the PIM context with a SQLite connection string, exposes that same context as
 * IPIMStorage, and adds PIMDbFactory as a transient factory.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelveTix.Base.Server;
using PelveTix.Shared.Core.Data;

namespace PelveTix.PIM.Core.Data
{
    /// <summary>Registers the PIM database: connection string "PIM" of appsettings.json.</summary>
    public class PIMDatabaseResolver : IDatabaseResolver
    {
        public void Register(IServiceCollection services, IConfiguration configuration)
        {
            var connectionString = BaseStartup.GetSqliteConnectionString(configuration, "PIM");
            services.AddDbContext<PIMDatabaseManager>(options => PIMDatabaseManager.Configure(options, connectionString));
            // Resolving the registered context, not a new instance, makes IPIMStorage the scoped
            // PIMDatabaseManager, which casts to DbContext rely on.
            services.AddScoped<IPIMStorage>(sp => sp.GetRequiredService<PIMDatabaseManager>());
            services.AddTransient<ICustomDbFactory, PIMDbFactory>();
        }
    }
}
