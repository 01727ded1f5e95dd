/*
 * Brings the PIM database schema up to date through Entity Framework Core migrations. Update opens
 * a DI scope, resolves PIMDatabaseManager inside it and migrates; both the scope and the manager
 * are disposed when Update returns.
 */
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PelveTix.Auth.Contract.ConfigEntities;
using PelveTix.Auth.Contract.Definitions;
using PelveTix.PIM.Core.Data;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Server.Configuration;

namespace PelveTix.PIM.Server.Configuration
{
    public class PIMDatabaseUpdateConfigure : IDatabaseUpdateConfigure, IConfigSortable
    {
        #region Public Methods and Operators

        public string GetModuleName()
        {
            return nameof(PIM);
        }

        public string GetName()
        {
            return MethodBase.GetCurrentMethod().DeclaringType.Name;
        }

        public double GetSortOrder()
        {
            return 50;
        }

        public void Update(IApplicationBuilder app, EnvironmentMode environmentMode, ILogger logger, string testTenantId, IConfigEntities configEntities)
        {
            // Resolving from a fresh scope ties any scoped registration of the manager to this
            // call, and disposing the scope releases it.
            using var serviceScope = app.ApplicationServices.GetRequiredService<IServiceScopeFactory>().CreateScope();
            using var databaseManager = serviceScope.ServiceProvider.GetService<PIMDatabaseManager>();
            // Applies every pending migration, creating the database first if it does not exist.
            databaseManager.Database.Migrate();
        }

        #endregion

    }

}
