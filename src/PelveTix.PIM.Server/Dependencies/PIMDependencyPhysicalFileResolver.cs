/*
 * Loads the PIM settings once during registration and makes them injectable in two ways: as the
 * settings object itself, and wrapped in a PIMModuleAppSettings exposed as IModuleAppSettings.
 * Both registrations are singletons holding the same settings instance, so a change made through
 * one is visible through the other.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using PelveTix.Auth.Contract.Definitions;
using PelveTix.PIM.Core.Configuration;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Server.Dependencies;

namespace PelveTix.PIM.Server.Dependencies
{
    public class PIMDependencyPhysicalFileResolver : IDependencyResolver, IConfigSortable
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
            // Sort value 51, one above the PIM core resolver's 50.
            return 51;
        }

        public void Register(IServiceCollection services, EnvironmentMode environmentMode)
        {
            var appSettings = PIMAppSettingsHelper.GetPIMAppSettings();

            services.AddSingleton(appSettings);

            // Name carries the namespace-qualified type name of PIMAppSettings, and Settings holds
            // the same instance registered just above.
            var moduleAppSettings = new PIMModuleAppSettings
            {
                Name = typeof(PIMAppSettings).FullName,
                Settings = appSettings
            };
            services.AddSingleton<IModuleAppSettings>(moduleAppSettings);
        }

        public DependencyType GetDependencyType()
        {
            return DependencyType.PhysicalFile;
        }

        #endregion

    }

}
