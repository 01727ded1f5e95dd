// Stand-in for the maker's framework (server contracts, menu and jobs the PIM module names); not the real framework.
using System.Reflection;
using System.Security.Claims;
using Cronos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi;
using PelveTix.Auth.Contract.ConfigEntities;
using PelveTix.Auth.Contract.Definitions.AppConfigs;
using PelveTix.Auth.Contract.Models;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Models.Auth.InMemory;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Server.Configuration;
using PelveTix.Shared.Server.Dependencies;
using PelveTix.Shared.Server.Jobs;
using PelveTix.Shared.Server.Services.Menu;
using PelveTix.Shared.Server.StartupConfigures;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.AspNetCore.SwaggerUI;

namespace PelveTix.Shared.Server.Configuration
{
    public interface IStartupInstruction
    {
        void Execute(ConfigurationItemsContainer container);
    }

    /// <summary>Everything the modules hand the framework at start.</summary>
    public class ConfigurationItemsContainer
    {
        public List<Assembly> ServerAssemblies { get; } = new();
        public List<Assembly> GdprAssemblies { get; } = new();
        public List<IDatabaseResolver> DatabaseResolvers { get; } = new();
        public List<IDatabaseUpdateConfigure> DatabaseUpdateConfigure { get; } = new();
        public List<IAppConfigDefinition> AppConfigDefinitions { get; } = new();
        public List<IDependencyResolver> DependencyResolvers { get; } = new();
        public List<MenuLayerBase> MenuLayers { get; } = new();
        public List<IAuthInMemoryTestData> AuthInMemoryTestDataList { get; } = new();
        public List<IRoutingDefinition> RoutingDefinitions { get; } = new();
        public List<IFoundationDataInjector> FoundationDataInjectors { get; } = new();
        public List<ISettingSetup> SettingSetups { get; } = new();
        public List<IDemoTestDataSetup> DemoTestDataSetups { get; } = new();
        public List<IStartupConfigure> StartupConfigure { get; } = new();
    }

    public static class AssemblyBootstrap
    {
        public static void ExecuteStartupInstructions(ConfigurationItemsContainer container, IEnumerable<IStartupInstruction> startupInstructions)
        {
            foreach (var instruction in startupInstructions)
            {
                instruction.Execute(container);
            }
        }
    }

    public enum AuthModeType
    {
        AuthInMemoryPIM,
        AuthServer
    }

    public class AuthSettings
    {
        public AuthModeType AuthModeType { get; set; }
    }

    public class MailSettings
    {
        public bool TaskEnabled { get; set; }
        public string CronSchedulingExpression { get; set; }
    }

    /// <summary>The "AppSettings" section of appsettings.json.</summary>
    public class AppSettings
    {
        public AuthSettings AuthSettings { get; set; } = new();
        public MailSettings MailSettings { get; set; } = new();
        public string FaviconUrl { get; set; }
    }

    public interface IDatabaseUpdateConfigure
    {
        void Update(IApplicationBuilder app, EnvironmentMode environmentMode, ILogger logger, string testTenantId, IConfigEntities configEntities);
    }
}

namespace PelveTix.Shared.Server.Dependencies
{
    public enum DependencyType
    {
        PhysicalFile,
        Company
    }

    public interface IDependencyResolver
    {
        void Register(IServiceCollection services, EnvironmentMode environmentMode);
        DependencyType GetDependencyType();
    }

    public class MapMvcRouteItem
    {
        public string Name { get; set; }
        public string Template { get; set; }
    }

    public interface IRoutingDefinition
    {
        string StartPageUrl { get; }
        List<MapMvcRouteItem> MapMvcRoutes { get; }
        string ErrorPage404Url { get; }
        string ErrorPage500Url { get; }
        string ErrorPageExceptionUrl { get; }
        void Register(IApplicationBuilder app, EnvironmentMode environmentMode);
    }
}

namespace PelveTix.Shared.Server.StartupConfigures
{
    public interface IStartupConfigureApplication
    {
        void Configure(IApplicationBuilder app);
    }

    public interface IStartupConfigureService
    {
        void ConfigureServices(IServiceCollection services);
    }

    public interface IStartupConfigure
    {
        void ApplySwaggerGenOptions(SwaggerGenOptions options);
        void ApplySwaggerUiOptions(SwaggerUIOptions options);
        IEnumerable<IStartupConfigureApplication> GetConfigureApplications();
        IEnumerable<IStartupConfigureService> GetConfigureServices();
    }
}

namespace PelveTix.Shared.Server.Code.Api
{
    public static class SwaggerHelper
    {
        public static OpenApiInfo GetOpenApiModuleInfo(string moduleName) => new() { Title = $"PelveTix {moduleName} API", Version = "v1" };
    }
}

namespace PelveTix.Shared.Server.Code.Exporting
{
    public class RoleEntityModel
    {
        public string EntityId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Entities a module exports with a role, connected to the role it names.</summary>
    public interface IAuthExportRoleEntityService
    {
        List<RoleEntityModel> GetRoleEntitiesToExport();
        string RoleIdToConnectTheEntitiesTo { get; }
    }
}

namespace PelveTix.Shared.Server.Services
{
    /// <summary>Checks a user's name and password.</summary>
    public interface IAccountWebAppService
    {
        /// <summary>The user, or null when the name or password is wrong.</summary>
        AuthSharedUserBaseModel ValidateUser(string userName, string password);
    }

    public class ImpersonateFilterParams
    {
        public List<AuthSharedUserBaseModel> ActiveUsers { get; set; } = new();
    }

    /// <summary>Chooses which users an administrator may impersonate, and how they are shown.</summary>
    public interface IImpersonateFilter
    {
        List<AuthSharedUserBaseModel> Filter(ImpersonateFilterParams impersonateFilterParams);
        string GetImpersonateDisplayOutputString(AuthSharedUserBaseModel user, IEnumerable<AuthCustomFieldModel> availableUserCustomFields);
        void AfterSuccessLogin(string userId, HttpContext httpContext);
    }
}

namespace PelveTix.Shared.Server.Services.Menu
{
    public class MenuLink
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public string Target { get; set; }
        public string Icon { get; set; }
        public string PolicyName { get; private set; }
        public Func<ClaimsPrincipal, HttpContext, IServiceProvider, bool> CustomAccessCheck { get; private set; }

        /// <summary>Shows the link only to users that meet the policy.</summary>
        public MenuLink Policy(string policyName)
        {
            PolicyName = policyName;
            return this;
        }

        /// <summary>Shows the link only when the check passes.</summary>
        public MenuLink RequireCustomAccessCheck(Func<ClaimsPrincipal, HttpContext, IServiceProvider, bool> check)
        {
            CustomAccessCheck = check;
            return this;
        }
    }

    public class SubMenu
    {
        public List<MenuLink> Children { get; } = new();

        public void ClearChildren() => Children.Clear();

        public MenuLink AddLink(string title, string url, string target, string icon)
        {
            var link = new MenuLink { Title = title, Url = url, Target = target, Icon = icon };
            Children.Add(link);
            return link;
        }
    }

    /// <summary>A change to a menu; layers apply in LayerOrder.</summary>
    public abstract class MenuLayerBase
    {
        public abstract string LayerHandle { get; }
        public abstract double LayerOrder { get; }
        public abstract bool IsApplicableForMenuIdentifier(string menuIdentifier);
        public abstract void Apply(SubMenu rootNode, IUrlHelper urlHelper);
    }

    /// <summary>Builds a menu from the layers and keeps the links the user may see.</summary>
    public class MenuService
    {
        private readonly ConfigurationItemsContainer _container;
        private readonly IAuthorizationService _authorizationService;
        private readonly IServiceProvider _serviceProvider;

        public MenuService(ConfigurationItemsContainer container, IAuthorizationService authorizationService, IServiceProvider serviceProvider)
        {
            _container = container;
            _authorizationService = authorizationService;
            _serviceProvider = serviceProvider;
        }

        public async Task<List<MenuLink>> GetVisibleLinksAsync(string menuIdentifier, IUrlHelper urlHelper, HttpContext httpContext)
        {
            var root = new SubMenu();
            foreach (var layer in _container.MenuLayers.Where(x => x.IsApplicableForMenuIdentifier(menuIdentifier)).OrderBy(x => x.LayerOrder))
            {
                layer.Apply(root, urlHelper);
            }

            var visible = new List<MenuLink>();
            foreach (var link in root.Children)
            {
                if (link.PolicyName != null && !(await _authorizationService.AuthorizeAsync(httpContext.User, link.PolicyName)).Succeeded)
                {
                    continue;
                }
                if (link.CustomAccessCheck != null && !link.CustomAccessCheck(httpContext.User, httpContext, _serviceProvider))
                {
                    continue;
                }
                visible.Add(link);
            }
            return visible;
        }
    }
}

namespace PelveTix.Shared.Server.Jobs
{
    public interface IJob
    {
        void Run();
    }

    public interface IJobManager
    {
        void AddRecurringJob<T>(string cronExpression) where T : IJob;
        void RemoveRecurringJobFromSchedule<T>() where T : IJob;
    }

    public interface IJobScheduler
    {
        void ScheduleJobs(AppSettings appSettings, IJobManager jobManager, IAllowedTenantService allowedTenantService, IEnvironmentHandler environmentHandler);
        void RemoveDisabledJobsFromSchedule(AppSettings appSettings, IJobManager jobManager, IAllowedTenantService allowedTenantService, IEnvironmentHandler environmentHandler);
    }

    /// <summary>Runs each recurring job, built in its own scope, at the times its cron expression gives (UTC).</summary>
    public class JobManager : BackgroundService, IJobManager
    {
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly ILogger<JobManager> _logger;
        private readonly Dictionary<Type, CronExpression> _jobs = new();

        public JobManager(IServiceScopeFactory scopeFactory, ILogger<JobManager> logger)
        {
            _scopeFactory = scopeFactory;
            _logger = logger;
        }

        public void AddRecurringJob<T>(string cronExpression) where T : IJob
        {
            lock (_jobs) _jobs[typeof(T)] = CronExpression.Parse(cronExpression);
        }

        public void RemoveRecurringJobFromSchedule<T>() where T : IJob
        {
            lock (_jobs) _jobs.Remove(typeof(T));
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            var nextRuns = new Dictionary<Type, DateTime?>();
            while (!stoppingToken.IsCancellationRequested)
            {
                var now = DateTime.UtcNow;
                List<KeyValuePair<Type, CronExpression>> jobs;
                lock (_jobs) jobs = _jobs.ToList();
                foreach (var (jobType, cron) in jobs)
                {
                    if (!nextRuns.TryGetValue(jobType, out var next))
                    {
                        nextRuns[jobType] = next = cron.GetNextOccurrence(now);
                    }
                    if (next != null && next <= now)
                    {
                        RunJob(jobType);
                        nextRuns[jobType] = cron.GetNextOccurrence(now);
                    }
                }
                foreach (var removed in nextRuns.Keys.Except(jobs.Select(x => x.Key)).ToList())
                {
                    nextRuns.Remove(removed);
                }
                await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken).ContinueWith(_ => { });
            }
        }

        private void RunJob(Type jobType)
        {
            try
            {
                using var scope = _scopeFactory.CreateScope();
                ((IJob)ActivatorUtilities.CreateInstance(scope.ServiceProvider, jobType)).Run();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Job {Job} failed", jobType.Name);
            }
        }
    }
}
