// Stand-in for the maker's framework (shared contracts and helpers the PIM module names); not the real framework.
using System.Reflection;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PelveTix.Auth.Contract.Definitions;
using PelveTix.Auth.Contract.Models;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Definitions;
using PelveTix.Shared.Core.Models.CustomField;
using PelveTix.Shared.Core.Models.CustomFieldFileTransformation;
using PelveTix.Shared.Core.Models.ExportTemplate;
using PelveTix.Shared.Core.Models.TenantMigration;
using PelveTix.Shared.Core.Types;

namespace PelveTix.Shared.Core.Configuration
{
    public enum EnvironmentMode
    {
        Development,
        Test,
        Production
    }

    /// <summary>Settings a module publishes under its settings type's name.</summary>
    public interface IModuleAppSettings
    {
        string Name { get; set; }
        object Settings { get; set; }
    }

    /// <summary>Data every environment needs, production included.</summary>
    public interface IFoundationDataInjector
    {
        void Inject(IServiceProvider serviceProvider);
    }

    /// <summary>Demo and test data, loaded outside production only.</summary>
    public interface IDemoTestDataSetup
    {
        void Setup(IServiceProvider serviceProvider);
    }

    /// <summary>
    /// Finds the settings files: appsettings.json and the module's own {module}settings.json, each
    /// with its environment variant, in the executable's folder.
    /// </summary>
    public static class SettingsHelper
    {
        public static string ModuleName { get; private set; }
        public static string EnvironmentName { get; private set; }
        public static string BasePath { get; private set; }

        public static void Init(string moduleName, string environmentName, string basePath)
        {
            ModuleName = moduleName;
            EnvironmentName = environmentName;
            BasePath = basePath;
        }

        public static void AddJsonFiles(IConfigurationBuilder config)
        {
            foreach (var file in SettingsFiles())
            {
                config.AddJsonFile(Path.Combine(BasePath, file), optional: true, reloadOnChange: false);
            }
            // Environment variables and the command line still override the files, as in the default host.
            foreach (var source in config.Sources.Where(x => x is Microsoft.Extensions.Configuration.EnvironmentVariables.EnvironmentVariablesConfigurationSource
                         or Microsoft.Extensions.Configuration.CommandLine.CommandLineConfigurationSource).ToList())
            {
                config.Sources.Remove(source);
                config.Sources.Add(source);
            }
        }

        /// <summary>The module settings file alone, read into the given type.</summary>
        public static T GetModuleSettings<T>() where T : new()
        {
            var builder = new ConfigurationBuilder();
            foreach (var file in SettingsFiles().Skip(2))
            {
                builder.AddJsonFile(Path.Combine(BasePath ?? AppContext.BaseDirectory, file), optional: true, reloadOnChange: false);
            }
            return builder.Build().Get<T>() ?? new T();
        }

        private static IEnumerable<string> SettingsFiles()
        {
            var module = (ModuleName ?? "").ToLowerInvariant();
            return new[]
            {
                "appsettings.json", $"appsettings.{EnvironmentName}.json",
                $"{module}settings.json", $"{module}settings.{EnvironmentName}.json"
            };
        }
    }
}

namespace PelveTix.Shared.Core.Data
{
    /// <summary>Columns every stored entity has.</summary>
    public abstract class BaseEntity
    {
        protected BaseEntity()
        {
        }

        protected BaseEntity(string tenantId)
        {
            TenantId = tenantId;
        }

        public string TenantId { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime ModifiedUtc { get; set; }
        public DateTime? DeletedUtc { get; set; }
    }

    /// <summary>Saves one database context inside its own transaction.</summary>
    public interface IDbTransactionHandler
    {
        IDbContextTransaction BeginTransaction();
        int SaveChanges();
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>Registers a module's database context.</summary>
    public interface IDatabaseResolver
    {
        void Register(IServiceCollection services, IConfiguration configuration);
    }
}

namespace PelveTix.Shared.Core.Helpers.DateTimeProvider
{
    public interface IDateTimeProvider
    {
        DateTime Now();
    }

    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime Now() => DateTime.UtcNow;
    }
}

namespace PelveTix.Shared.Core.Helpers
{
    /// <summary>An id type of a module: its name is used in ids and in tenant migration.</summary>
    public interface IIdDefinition
    {
        string Name { get; }
    }

    public class SharedIdHelper
    {
        public string GetName<T>() where T : IIdDefinition, new() => new T().Name;

        /// <summary>
        /// A new id that holds the tenant id, so that a tenant migration, which swaps the tenant id
        /// in the exported text, gives the imported rows ids of their new tenant.
        /// </summary>
        public string GenerateUniqueMigrationSafeId<T>(string tenantId, string moduleName) where T : IIdDefinition, new()
        {
            return $"{tenantId}_{moduleName}_{GetName<T>()}_{Guid.NewGuid():N}";
        }
    }

    public class AuthTenantModel
    {
        public string TenantId { get; set; }
        public string Name { get; set; }
    }

    public static class SharedAuthTestDataHelper
    {
        public static AuthTenantModel GetTenant_Demo() => new() { TenantId = "DEMO_PelveTix_Tenant_Demo", Name = "Demo" };
    }

    /// <summary>
    /// Exported migration text names its tenant by a placeholder, so that an import can give every
    /// id and tenant column the importing tenant instead.
    /// </summary>
    public static class SharedTenantMigrationHelper
    {
        public const string TenantPlaceholder = "{{TENANT_ID}}";

        public static string GetExportJsonReplacement(string json, string tenantId) => json.Replace(tenantId, TenantPlaceholder);

        public static string GetImportJsonReplacement(string json, string tenantId) => json.Replace(TenantPlaceholder, tenantId);
    }
}

namespace PelveTix.Shared.Core.Helpers.Validation.Rules
{
    public interface IValidationRule
    {
        void Run(ICollection<string> foundErrors);
    }

    /// <summary>Runs every rule and returns all the errors they found.</summary>
    public abstract class RuleValidator
    {
        protected List<IValidationRule> _rules = new();

        public List<string> Run()
        {
            var errors = new List<string>();
            foreach (var rule in _rules)
            {
                rule.Run(errors);
            }
            return errors;
        }
    }

    /// <summary>
    /// An edit must find its stored entity unchanged since the edit form read it. Times are compared
    /// to the second, the precision a form field carries.
    /// </summary>
    public class BaseEntityEditRule : IValidationRule
    {
        public const string NotFoundError = "Entity could not be found, or it might have been deleted";
        public const string ModifiedError = "Entity has been modified";

        private readonly BaseEntity _storedEntity;
        private readonly DateTime _modifiedUtc;

        public BaseEntityEditRule(BaseEntity storedEntity, DateTime modifiedUtc)
        {
            _storedEntity = storedEntity;
            _modifiedUtc = modifiedUtc;
        }

        public void Run(ICollection<string> foundErrors)
        {
            if (_storedEntity == null)
            {
                foundErrors.Add(NotFoundError);
                return;
            }
            if (_storedEntity.ModifiedUtc.Ticks / TimeSpan.TicksPerSecond != _modifiedUtc.Ticks / TimeSpan.TicksPerSecond)
            {
                foundErrors.Add(ModifiedError);
            }
        }
    }
}

namespace PelveTix.Shared.Core.Services
{
    public interface IEnvironmentHandler
    {
        EnvironmentMode EnvironmentMode { get; }
    }

    /// <summary>The tenants that exist in this installation.</summary>
    public interface IAllowedTenantService
    {
        List<string> GetAllowedTenantIds();
    }

    public interface ICustomFieldService
    {
        List<AuthCustomFieldModel> GetCustomFieldsByEntity(string customFieldEntityId, string tenantId);
        AuthCustomFieldModel Get(string customFieldId);
    }

    public interface ICustomFieldValueService
    {
        Task AddValuesForEntityAsync(List<AddCustomFieldValueModel> values, string entityId, string tenantId,
            IDbTransactionHandler dbTransactionHandler, CancellationToken cancellationToken = default);

        Task UpdateValuesForEntityAsync(List<AddCustomFieldValueModel> values, CrudMode crudMode, string entityId, string tenantId,
            IDbTransactionHandler dbTransactionHandler, CancellationToken cancellationToken = default);

        /// <summary>The values of the given fields for the given entities, read through storage when one is given.</summary>
        List<CustomFieldWithValueModel> GetCustomFieldsWithValues(IEnumerable<string> entityIds, string customFieldEntityId,
            string tenantId, IEnumerable<string> customFieldIds, PelveTix.Base.Core.Data.IStorage storage = null);

        /// <summary>Every value of the entity's fields as text; only the given entities' when entityIds is set.</summary>
        List<CustomFieldWithStringValueModel> GetCustomFieldsWithStringValues(string customFieldEntityId, string tenantId, IEnumerable<string> entityIds = null);
    }

    public interface IInstanceContractBaseCreator
    {
        /// <summary>A transaction handler over the base database; with newContext, over a context of its own.</summary>
        IDbTransactionHandler CreateBaseDbTransactionHandler(bool newContext);
    }

    /// <summary>Replaces personal data of rows deleted longer ago than the given number of days.</summary>
    public interface IAnonymizingService
    {
        Task AnonymizeItemsAsync(int itemShouldBeAnonymousAfterTheseDays, CancellationToken cancellationToken = default);
    }

    public interface ITenantMigrationService : IConfigSortable
    {
        TenantMigrationInfo GetInfo(string tenantId);
        string Export(string tenantId, TenantMigrationExportFilter tenantMigrationExportFilter);
        TenantMigrationImportResult Import(string tenantId, string jsonData);
        void Exterminate(string tenantId);
    }

    public class SharedSettingWithDefaultValue
    {
        public SharedSettingDefinition SharedSetting { get; set; }
        public object DefaultValue { get; set; }
        /// <summary>Kept in memory only, without a row in the base database.</summary>
        public bool AddDirectlyToMemory { get; set; }
    }

    public class SharedSettingWithValue
    {
        public string SettingName { get; set; }
        /// <summary>The tenant or user the value is for.</summary>
        public string EntityId { get; set; }
        public object Value { get; set; }
        public SharedSettingActionType ActionType { get; set; }
    }

    public interface ISettingSetup : IConfigSortable
    {
        IEnumerable<SharedSettingWithDefaultValue> GetSharedSettingsWithDefaultObjectValue(IServiceProvider serviceProvider);
        IEnumerable<SharedSettingWithValue> GetUserSharedSettings(IServiceProvider serviceProvider, IEnvironmentHandler environmentHandler);
        IEnumerable<SharedSettingWithValue> GetTenantSharedSettings(IServiceProvider serviceProvider, IEnvironmentHandler environmentHandler);
    }
}

namespace PelveTix.Shared.Core.Services.ExportTemplate
{
    /// <summary>Offers the fields and data of one kind of entity to export templates.</summary>
    public interface IExportTemplateEntityService
    {
        string Id { get; set; }
        string Name { get; set; }
        string CustomFieldEntityId { get; set; }
        List<ExportTemplateEntityProperty> GetAllProperties(string tenantId);
        List<ExportTemplateDataItem> GetData(List<string> entityIds, List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId);
        List<ExportTemplateDataItem> GetAllEntitiesData(List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId);
    }

    public interface IExportTemplateEntityServiceResolver
    {
        /// <summary>The registered export service with this id, or null.</summary>
        IExportTemplateEntityService ResolveById(string id);
    }

    public class ExportTemplateEntityServiceResolver : IExportTemplateEntityServiceResolver
    {
        private readonly IEnumerable<IExportTemplateEntityService> _services;

        public ExportTemplateEntityServiceResolver(IEnumerable<IExportTemplateEntityService> services)
        {
            _services = services;
        }

        public IExportTemplateEntityService ResolveById(string id) => _services.FirstOrDefault(x => x.Id == id);
    }
}

namespace PelveTix.Shared.Core.Services.CustomFieldFile
{
    public interface ICustomFieldFileTransformationService : IConfigSortable
    {
        IEnumerable<CustomFieldEntityFileTransformationItem> GetCustomFieldDefinitionFileTransformations();
    }
}

namespace PelveTix.Shared.Core.Models.TenantMigration
{
    public abstract class TenantMigrationSpecificationBaseModel
    {
        public string Version { get; set; }
        public DateTime GeneratedTimeStamp { get; set; }
    }

    /// <summary>Which entity types an export holds: all, unless names are listed to leave out.</summary>
    public class TenantMigrationExportFilter
    {
        public List<string> ExcludedEntityNames { get; set; } = new();

        public bool CheckExport(string entityName) => !ExcludedEntityNames.Contains(entityName);
    }

    public class TenantMigrationEntityInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Count { get; set; }
    }

    public class TenantMigrationInfo
    {
        public TenantMigrationInfo(string tenantId)
        {
            TenantId = tenantId;
        }

        public string TenantId { get; }
        public List<TenantMigrationEntityInfo> AvailableEntities { get; } = new();
    }

    public class TenantMigrationImportError
    {
        public string Message { get; set; }
        public string EntityName { get; set; }
        public string EntityId { get; set; }
    }

    public class TenantMigrationImportResult
    {
        public List<TenantMigrationImportError> Errors { get; } = new();
        public bool IsSuccess => !Errors.Any();

        public void AddException(Exception exception, string entityName, string entityId)
        {
            var message = exception.InnerException?.Message ?? exception.Message;
            Errors.Add(new TenantMigrationImportError { Message = message, EntityName = entityName, EntityId = entityId });
        }
    }
}

namespace PelveTix.Shared.Core.SharedImplementations.AuthContract
{
    public class AuthContractJsonConverter
    {
        private readonly JsonSerializerSettings _settings = new() { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented };

        public string SerializeObject(object value) => JsonConvert.SerializeObject(value, _settings);

        public T DeserializeObject<T>(string json) => JsonConvert.DeserializeObject<T>(json, _settings);
    }

    public static class AuthContractJsonConverterFactory
    {
        public static AuthContractJsonConverter Create() => new();
    }
}

namespace PelveTix.Shared.Core.Models.Auth.InMemory
{
    public class AuthInMemoryUser : AuthSharedUserBaseModel
    {
        public string Password { get; set; }
    }

    /// <summary>Users a module signs in with when auth runs in memory.</summary>
    public interface IAuthInMemoryTestData
    {
        List<AuthInMemoryUser> GetUsers();
    }
}
