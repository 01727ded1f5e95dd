/*
 * Delegates service registration and pipeline setup to BaseStartup after gathering module
 * configuration. ConfigureServices runs the base and PIM startup instructions into a shared
 * ConfigurationItemsContainer, then hands that container, with the configuration and environment,
 * to BaseStartup. Configure receives the container and the auth application config by injection
 * and passes them on with the stored configuration.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PelveTix.Auth.Contract.ConfigEntities;
using PelveTix.Auth.Contract.ConfigEntities.Applications;
using PelveTix.Base.Server;
using PelveTix.Base.Server.Configuration;
using PelveTix.PIM.Server.Configuration;
using PelveTix.Shared.Server.Configuration;
using ConfigurationItemsContainer = PelveTix.Shared.Server.Configuration.ConfigurationItemsContainer;

namespace PelveTix.PIM.Server
{
    public class Startup
    {
        public IConfiguration Configuration { get; set; }
        public IWebHostEnvironment Environment { get; set; }

        public Startup(IConfiguration configuration, IWebHostEnvironment environment)
        {
            Environment = environment;
            this.Configuration = configuration;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            // ExecuteStartupInstructions receives the instructions in list order, base before PIM.
            List<IStartupInstruction> startupInstructions = new List<IStartupInstruction>()
            {
                new BaseStartupInstruction(),
                new PIMStartupInstruction()
            };
            ConfigurationItemsContainer configurationItemsContainer = new ConfigurationItemsContainer();
            // The container is filled here, before BaseStartup.ConfigureServices receives it
            // already populated.
            PelveTix.Shared.Server.Configuration.AssemblyBootstrap.ExecuteStartupInstructions(
                configurationItemsContainer, startupInstructions);
            BaseStartup.ConfigureServices(services, this.Configuration, Environment, configurationItemsContainer);
        }

        /// <summary>
        /// ASP.NET Core resolves the extra Configure parameters from the service container, so
        /// ConfigHandler, ConfigurationItemsContainer and ApplicationConfig must be registered
        /// during ConfigureServices or startup fails.
        /// </summary>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment environment, ConfigHandler configHandler,
            ConfigurationItemsContainer configurationItemsContainer, ApplicationConfig authApplication)
        {
            BaseStartup.Configure(app, environment, configHandler, this.Configuration, configurationItemsContainer, authApplication);
        }
    }
}
