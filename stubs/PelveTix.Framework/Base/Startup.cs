// Stand-in for the maker's framework (its start: services, sign-in, routing, start-up data, jobs, Swagger); not the real framework.
using System.Reflection;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PelveTix.Auth.Contract.ConfigEntities;
using PelveTix.Auth.Contract.ConfigEntities.Applications;
using PelveTix.Auth.Contract.Definitions;
using PelveTix.Auth.Contract.Definitions.AppConfigs;
using PelveTix.Base.Core.Data;
using PelveTix.Base.Server.Areas.Admin.WebAppServices;
using PelveTix.Base.Server.Configuration;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Services.ExportTemplate;
using PelveTix.Shared.Server.Configuration;
using PelveTix.Shared.Server.Dependencies;
using PelveTix.Shared.Server.Jobs;
using PelveTix.Shared.Server.Services.Menu;

namespace PelveTix.Base.Server.Configuration
{
    /// <summary>The policies and custom field entities of every module's app config definition.</summary>
    public class ConfigHandler : IConfigEntities
    {
        public ConfigHandler(IEnumerable<IAppConfigDefinition> definitions)
        {
            Policies = definitions.SelectMany(x => x.GetPolicies()).ToList();
            CustomFieldEntityDefinitions = definitions.SelectMany(x => x.GetCustomFieldEntityDefinitions()).ToList();
        }

        public IEnumerable<PolicyDefinition> Policies { get; }
        public IEnumerable<CustomFieldEntityDefinition> CustomFieldEntityDefinitions { get; }
    }

    /// <summary>The framework's own part: its controllers and views, and its developer menu.</summary>
    public class BaseStartupInstruction : IStartupInstruction
    {
        public void Execute(ConfigurationItemsContainer container)
        {
            container.ServerAssemblies.Add(typeof(BaseStartupInstruction).Assembly);
            container.MenuLayers.Add(new BaseDeveloperMenuLayer());
        }
    }

    public class BaseDeveloperMenuLayer : MenuLayerBase
    {
        public override string LayerHandle => "BASE_DEVELOPER";
        public override double LayerOrder => 1;

        public override bool IsApplicableForMenuIdentifier(string menuIdentifier) => menuIdentifier == "DEVELOPER";

        public override void Apply(SubMenu rootNode, IUrlHelper urlHelper)
        {
            rootNode.AddLink("API (Swagger)", urlHelper.Content("~/swagger"), null, "fa-code");
        }
    }
}

namespace PelveTix.Base.Server
{
    public static class BaseStartup
    {
        public const string TenantClaimType = "tid";

        public static EnvironmentMode GetEnvironmentMode(IWebHostEnvironment environment) =>
            environment.IsProduction() ? EnvironmentMode.Production : environment.IsDevelopment() ? EnvironmentMode.Development : EnvironmentMode.Test;

        /// <summary>An SQLite connection string whose file folder, relative to the content root, exists.</summary>
        public static string GetSqliteConnectionString(IConfiguration configuration, string name)
        {
            var builder = new SqliteConnectionStringBuilder(configuration.GetConnectionString(name));
            var folder = Path.GetDirectoryName(Path.GetFullPath(builder.DataSource));
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            return builder.ToString();
        }

        public static void ConfigureServices(IServiceCollection services, IConfiguration configuration, IWebHostEnvironment environment,
            ConfigurationItemsContainer container)
        {
            var environmentMode = GetEnvironmentMode(environment);
            services.AddSingleton(container);
            services.AddSingleton(configuration.GetSection("AppSettings").Get<AppSettings>() ?? new AppSettings());
            var configHandler = new ConfigHandler(container.AppConfigDefinitions);
            services.AddSingleton(configHandler);
            services.AddSingleton<IConfigEntities>(configHandler);
            services.AddSingleton(new ApplicationConfig { ApplicationId = "PIM", Name = environment.ApplicationName });
            services.AddSingleton<IEnvironmentHandler>(new EnvironmentHandler(environmentMode));

            services.AddDbContext<BaseDatabaseManager>(options => options.UseSqlite(GetSqliteConnectionString(configuration, "Base")));
            services.AddScoped<IStorage>(sp => sp.GetRequiredService<BaseDatabaseManager>());
            services.AddSingleton<IDateTimeProvider, DateTimeProvider>();
            services.AddSingleton<SharedIdHelper>();
            services.AddTransient<ICustomFieldService, CustomFieldService>();
            services.AddTransient<ICustomFieldValueService, CustomFieldValueService>();
            services.AddTransient<IInstanceContractBaseCreator, InstanceContractBaseCreator>();
            services.AddTransient<IExportTemplateEntityServiceResolver, ExportTemplateEntityServiceResolver>();
            services.AddTransient<IAllowedTenantService, AllowedTenantService>();
            services.AddTransient<ApiBasicAuthTenantClientWebAppService>();
            services.AddTransient<SharedSettingService>();
            services.AddTransient<MenuService>();
            services.AddSingleton<JobManager>();
            services.AddSingleton<IJobManager>(sp => sp.GetRequiredService<JobManager>());
            services.AddHostedService(sp => sp.GetRequiredService<JobManager>());

            foreach (var resolver in container.DatabaseResolvers)
            {
                resolver.Register(services, configuration);
            }
            foreach (var resolver in container.DependencyResolvers
                         .OrderBy(x => x.GetDependencyType() == DependencyType.PhysicalFile ? 0 : 1)
                         .ThenBy(x => (x as IConfigSortable)?.GetSortOrder() ?? 0))
            {
                resolver.Register(services, environmentMode);
            }

            var mvc = services.AddControllersWithViews();
            foreach (var assembly in container.ServerAssemblies.Distinct())
            {
                mvc.AddApplicationPart(assembly);
            }

            services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
                .AddCookie(options =>
                {
                    options.LoginPath = "/Account/Login";
                    options.AccessDeniedPath = "/Account/AccessDenied";
                });
            services.AddAuthorization(options =>
            {
                foreach (var policy in configHandler.Policies)
                {
                    options.AddPolicy(policy.Name, builder => builder.RequireAuthenticatedUser().RequireRole(policy.Roles));
                }
            });

            services.AddSwaggerGen(options =>
            {
                options.DocInclusionPredicate((documentName, api) => api.GroupName == documentName);
                foreach (var startupConfigure in container.StartupConfigure)
                {
                    startupConfigure.ApplySwaggerGenOptions(options);
                }
            });
            foreach (var configureService in container.StartupConfigure.SelectMany(x => x.GetConfigureServices()))
            {
                configureService.ConfigureServices(services);
            }
        }

        public static void Configure(IApplicationBuilder app, IWebHostEnvironment environment, ConfigHandler configHandler,
            IConfiguration configuration, ConfigurationItemsContainer container, ApplicationConfig authApplication)
        {
            var environmentMode = GetEnvironmentMode(environment);
            var logger = app.ApplicationServices.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(BaseStartup));
            var routingDefinitions = container.RoutingDefinitions.OrderBy(x => (x as IConfigSortable)?.GetSortOrder() ?? 0).ToList();

            if (environment.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            foreach (var routing in routingDefinitions)
            {
                routing.Register(app, environmentMode);
            }
            app.UseStaticFiles();
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            foreach (var configureApplication in container.StartupConfigure.SelectMany(x => x.GetConfigureApplications()))
            {
                configureApplication.Configure(app);
            }
            app.UseSwagger();
            app.UseSwaggerUI(options =>
            {
                foreach (var startupConfigure in container.StartupConfigure)
                {
                    startupConfigure.ApplySwaggerUiOptions(options);
                }
            });
            app.UseEndpoints(endpoints =>
            {
                foreach (var route in routingDefinitions.SelectMany(x => x.MapMvcRoutes))
                {
                    endpoints.MapControllerRoute(route.Name, route.Template);
                }
                var startPage = routingDefinitions.Select(x => x.StartPageUrl).FirstOrDefault(x => !string.IsNullOrEmpty(x));
                if (startPage != null)
                {
                    endpoints.MapGet("/", context =>
                    {
                        context.Response.Redirect(context.Request.PathBase + startPage.TrimStart('~'));
                        return Task.CompletedTask;
                    });
                }
                VendorFiles.Map(endpoints);
            });

            using (var scope = app.ApplicationServices.CreateScope())
            {
                scope.ServiceProvider.GetRequiredService<BaseDatabaseManager>().Database.EnsureCreated();
            }
            var testTenantId = PelveTix.Shared.Core.Helpers.SharedAuthTestDataHelper.GetTenant_Demo().TenantId;
            foreach (var update in container.DatabaseUpdateConfigure)
            {
                update.Update(app, environmentMode, logger, testTenantId, configHandler);
            }

            using (var scope = app.ApplicationServices.CreateScope())
            {
                var services = scope.ServiceProvider;
                var environmentHandler = services.GetRequiredService<IEnvironmentHandler>();
                // Settings come first: the test data setups read the tenants' settings.
                services.GetRequiredService<SharedSettingService>().Apply(container.SettingSetups, services, environmentHandler);
                foreach (var injector in container.FoundationDataInjectors)
                {
                    injector.Inject(services);
                }
                if (environmentMode != EnvironmentMode.Production)
                {
                    foreach (var setup in container.DemoTestDataSetups)
                    {
                        setup.Setup(services);
                    }
                }

                var appSettings = services.GetRequiredService<AppSettings>();
                var jobManager = services.GetRequiredService<IJobManager>();
                var allowedTenantService = services.GetRequiredService<IAllowedTenantService>();
                foreach (var schedulerType in container.ServerAssemblies.Distinct().SelectMany(x => x.GetTypes())
                             .Where(x => typeof(IJobScheduler).IsAssignableFrom(x) && x.IsClass && !x.IsAbstract))
                {
                    var scheduler = (IJobScheduler)ActivatorUtilities.CreateInstance(services, schedulerType);
                    scheduler.ScheduleJobs(appSettings, jobManager, allowedTenantService, environmentHandler);
                    scheduler.RemoveDisabledJobsFromSchedule(appSettings, jobManager, allowedTenantService, environmentHandler);
                }
            }
        }
    }

    /// <summary>The scripts and styles the pages load, served from this assembly (see the project file).</summary>
    public static class VendorFiles
    {
        private static readonly Dictionary<string, (string Resource, string ContentType)> Files = new()
        {
            ["/base/js/vendor/jquery/jquery.min.js"] = ("vendor/jquery.min.js", "text/javascript"),
            ["/base/js/vendor/inspinia/plugins/validate/jquery.validate.min.js"] = ("vendor/jquery.validate.min.js", "text/javascript"),
            ["/base/css/vendor/bootstrap.min.css"] = ("vendor/bootstrap.min.css", "text/css")
        };

        public static void Map(Microsoft.AspNetCore.Routing.IEndpointRouteBuilder endpoints)
        {
            foreach (var (path, file) in Files)
            {
                endpoints.MapGet(path, () => Results.Stream(typeof(VendorFiles).Assembly.GetManifestResourceStream(file.Resource)!, file.ContentType));
            }
        }
    }
}
