/*
 * Registers the parts of the PIM module with the shared startup container: assemblies, database
 * resolver and migration step, app config definition, dependency resolvers, menu layers, in-memory
 * auth test data, routing, foundation data, settings, demo and test data setups, and a startup
 * configure step. Execute only adds objects to the container's lists and runs none of them. When
 * and in what order each is used depends on the code that reads the container.
 */
using System.Reflection;
using PelveTix.Auth.Contract.Definitions.AppConfigs;
using PelveTix.PIM.Core.Configuration;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.DataImporters.DemoTest;
using PelveTix.PIM.Core.Data.DataImporters.Foundation;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Server.Configuration.MenuLayers;
using PelveTix.PIM.Server.Dependencies;
using PelveTix.PIM.Server.Code.Settings;
using PelveTix.PIM.Server.StartupConfigures;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Models.Auth.InMemory;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Server.Configuration;
using PelveTix.Shared.Server.Dependencies;
using PelveTix.Shared.Server.Services.Menu;

namespace PelveTix.PIM.Server.Configuration
{
    public class PIMStartupInstruction: IStartupInstruction
    {

        #region Public Methods and Operators

        public void Execute(ConfigurationItemsContainer container)
        {
            // The server assembly is found from this class's own type, and the GDPR assembly from
            // PIMDatabaseManager's type, so each follows the assembly that defines that type.
            container.ServerAssemblies.Add(Assembly.GetAssembly(typeof(PIMStartupInstruction)));
            container.GdprAssemblies.Add(Assembly.GetAssembly(typeof(PIMDatabaseManager)));
            container.DatabaseResolvers.Add(new PIMDatabaseResolver());
            container.DatabaseUpdateConfigure.Add(new PIMDatabaseUpdateConfigure());
            container.AppConfigDefinitions.Add(new PIMCoreAppConfigDefinition());
            // The physical file resolver is added before the core resolver. They also carry sort
            // values 51 and 50, so which runs first depends on whether the container's readers
            // sort by that value.
            container.DependencyResolvers.Add(new PIMDependencyPhysicalFileResolver());

            container.MenuLayers.Add(new PIMCore_MainMenuLayer());
            container.MenuLayers.Add(new PIMSample_ExtendedMainMenuLayer());
            container.MenuLayers.Add(new PIMSample_DeveloperMenuLayer());

            container.DependencyResolvers.Add(new PIMDependencyCoreResolver());
            container.AuthInMemoryTestDataList.Add(new PIMAuthInMemoryTestData());
            container.RoutingDefinitions.Add(new PIMRoutingDefinition());
            container.FoundationDataInjectors.Add(new PIMFoundationDataInjector());

            container.SettingSetups.Add(new PIMSettingSetup());

            container.DemoTestDataSetups.Add(new PIMGenericCleanupDataSetup());
            container.DemoTestDataSetups.Add(new PIMDemoDataSetup());
            container.DemoTestDataSetups.Add(new PIMTestDataSetup());

            container.StartupConfigure.Add(new StartupPIMConfigureInstruction());
        }

        #endregion

    }

}
