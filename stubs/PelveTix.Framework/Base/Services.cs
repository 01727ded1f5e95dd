// Stand-in for the maker's framework (custom fields, settings, tenants, basic auth and impersonation over the base database); not the real framework.
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PelveTix.Auth.Contract.Models;
using PelveTix.Auth.Contract.Types;
using PelveTix.Base.Core.Data;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.Base.Core.Models.Service;
using PelveTix.Base.Server.Areas.Admin.WebAppServices;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Models.CustomField;
using PelveTix.Shared.Core.Types;
using PelveTix.Shared.Server.Configuration;

namespace PelveTix.Shared.Core.Services
{
    public class EnvironmentHandler : IEnvironmentHandler
    {
        public EnvironmentHandler(EnvironmentMode environmentMode)
        {
            EnvironmentMode = environmentMode;
        }

        public EnvironmentMode EnvironmentMode { get; }
    }

    /// <summary>The tenants of the users that can sign in.</summary>
    public class AllowedTenantService : IAllowedTenantService
    {
        private readonly ConfigurationItemsContainer _container;

        public AllowedTenantService(ConfigurationItemsContainer container)
        {
            _container = container;
        }

        public List<string> GetAllowedTenantIds() =>
            _container.AuthInMemoryTestDataList.SelectMany(x => x.GetUsers()).Select(x => x.TenantId).Distinct().ToList();
    }

    public class InstanceContractBaseCreator : IInstanceContractBaseCreator
    {
        private readonly IServiceProvider _serviceProvider;

        public InstanceContractBaseCreator(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IDbTransactionHandler CreateBaseDbTransactionHandler(bool newContext)
        {
            var storage = newContext
                ? new BaseDatabaseManager(_serviceProvider.GetRequiredService<DbContextOptions<BaseDatabaseManager>>())
                : _serviceProvider.GetRequiredService<BaseDatabaseManager>();
            return new BaseDbTransactionHandler(storage);
        }
    }

    public class CustomFieldService : ICustomFieldService
    {
        private readonly IStorage _storage;

        public CustomFieldService(IStorage storage)
        {
            _storage = storage;
        }

        public List<AuthCustomFieldModel> GetCustomFieldsByEntity(string customFieldEntityId, string tenantId) =>
            _storage.CustomFields.Where(x => x.CustomFieldEntityId == customFieldEntityId && x.TenantId == tenantId)
                .OrderBy(x => x.SortOrder).AsEnumerable().Select(ToModel).ToList();

        public AuthCustomFieldModel Get(string customFieldId)
        {
            var field = _storage.CustomFields.FirstOrDefault(x => x.CustomFieldId == customFieldId);
            return field == null ? null : ToModel(field);
        }

        public static AuthCustomFieldModel ToModel(CustomField field) => new()
        {
            CustomFieldId = field.CustomFieldId,
            Title = field.Title,
            FieldKey = field.FieldKey,
            DataType = field.DataType,
            FieldType = field.FieldType,
            ReadOnly = field.ReadOnly,
            OptionValuesJson = field.OptionValuesJson,
            AdditionalSettings = new AuthCustomFieldAdditionalSettings
            {
                Items = string.IsNullOrEmpty(field.AdditionalSettingsJson)
                    ? new List<AuthCustomFieldAdditionalSettingsItem>()
                    : JsonConvert.DeserializeObject<List<AuthCustomFieldAdditionalSettingsItem>>(field.AdditionalSettingsJson)
            }
        };
    }

    /// <summary>Custom field values: text from forms, stored typed by the field's data type.</summary>
    public class CustomFieldValueService : ICustomFieldValueService
    {
        private readonly IStorage _storage;

        public CustomFieldValueService(IStorage storage)
        {
            _storage = storage;
        }

        public Task AddValuesForEntityAsync(List<AddCustomFieldValueModel> values, string entityId, string tenantId,
            IDbTransactionHandler dbTransactionHandler, CancellationToken cancellationToken = default)
        {
            var storage = StorageOf(dbTransactionHandler);
            foreach (var value in values ?? new List<AddCustomFieldValueModel>())
            {
                var field = storage.CustomFields.FirstOrDefault(x => x.CustomFieldId == value.CustomFieldId && x.TenantId == tenantId);
                if (field != null)
                {
                    storage.CustomFieldValues.Add(ToEntity(field, value.Value, entityId, tenantId));
                }
            }
            return Task.CompletedTask;
        }

        public Task UpdateValuesForEntityAsync(List<AddCustomFieldValueModel> values, CrudMode crudMode, string entityId, string tenantId,
            IDbTransactionHandler dbTransactionHandler, CancellationToken cancellationToken = default)
        {
            var storage = StorageOf(dbTransactionHandler);
            if (crudMode != CrudMode.Add)
            {
                var fieldIds = (values ?? new List<AddCustomFieldValueModel>()).Select(x => x.CustomFieldId).ToList();
                storage.CustomFieldValues.RemoveRange(storage.CustomFieldValues.Where(x =>
                    x.EntityId == entityId && x.TenantId == tenantId && fieldIds.Contains(x.CustomFieldId)));
            }
            return AddValuesForEntityAsync(values, entityId, tenantId, dbTransactionHandler, cancellationToken);
        }

        public List<CustomFieldWithValueModel> GetCustomFieldsWithValues(IEnumerable<string> entityIds, string customFieldEntityId,
            string tenantId, IEnumerable<string> customFieldIds, IStorage storage = null)
        {
            storage ??= _storage;
            var entityIdList = entityIds.ToList();
            var fieldIdList = customFieldIds.ToList();
            var fields = storage.CustomFields.Where(x => x.CustomFieldEntityId == customFieldEntityId && x.TenantId == tenantId && fieldIdList.Contains(x.CustomFieldId))
                .ToDictionary(x => x.CustomFieldId);
            var fieldKeys = fields.Keys.ToList();
            return storage.CustomFieldValues.Where(x => x.TenantId == tenantId && entityIdList.Contains(x.EntityId) && fieldKeys.Contains(x.CustomFieldId))
                .AsEnumerable()
                .Select(x =>
                {
                    var field = fields[x.CustomFieldId];
                    return new CustomFieldWithValueModel
                    {
                        CustomFieldId = x.CustomFieldId,
                        EntityId = x.EntityId,
                        FieldKey = field.FieldKey,
                        DataType = field.DataType,
                        AdditionalSettings = CustomFieldService.ToModel(field).AdditionalSettings,
                        StringValue = x.StringValue,
                        IntValue = x.IntValue,
                        DecimalValue = x.DecimalValue,
                        DateTimeValue = x.DateTimeValue,
                        BoolValue = x.BoolValue,
                        TimeSpanValue = x.TimeSpanValue
                    };
                }).ToList();
        }

        public List<CustomFieldWithStringValueModel> GetCustomFieldsWithStringValues(string customFieldEntityId, string tenantId, IEnumerable<string> entityIds = null)
        {
            var fieldIds = _storage.CustomFields.Where(x => x.CustomFieldEntityId == customFieldEntityId && x.TenantId == tenantId)
                .Select(x => x.CustomFieldId).ToList();
            var entityIdList = entityIds?.ToList();
            return _storage.CustomFieldValues.Where(x => x.TenantId == tenantId && fieldIds.Contains(x.CustomFieldId)
                                                         && (entityIdList == null || entityIdList.Contains(x.EntityId)))
                .AsEnumerable()
                .Select(x => new CustomFieldWithStringValueModel { CustomFieldId = x.CustomFieldId, EntityId = x.EntityId, Value = ToText(x) })
                .ToList();
        }

        private IStorage StorageOf(IDbTransactionHandler handler) => (handler as BaseDbTransactionHandler)?.Storage ?? _storage;

        private static CustomFieldValue ToEntity(CustomField field, string text, string entityId, string tenantId)
        {
            var value = new CustomFieldValue { CustomFieldId = field.CustomFieldId, EntityId = entityId, TenantId = tenantId };
            var culture = CultureInfo.InvariantCulture;
            switch (field.DataType)
            {
                case CustomFieldDataType.Int:
                    value.IntValue = int.TryParse(text, NumberStyles.Integer, culture, out var i) ? i : null;
                    break;
                case CustomFieldDataType.Decimal:
                    value.DecimalValue = decimal.TryParse(text, NumberStyles.Number, culture, out var d) ? d : null;
                    break;
                case CustomFieldDataType.DateTime:
                case CustomFieldDataType.Date:
                    value.DateTimeValue = DateTime.TryParse(text, culture, DateTimeStyles.None, out var dt) ? dt : null;
                    break;
                case CustomFieldDataType.Bool:
                    value.BoolValue = bool.TryParse(text, out var b) ? b : null;
                    break;
                case CustomFieldDataType.TimeSpan:
                    value.TimeSpanValue = TimeSpan.TryParse(text, culture, out var t) ? t : null;
                    break;
                default:
                    value.StringValue = text;
                    break;
            }
            return value;
        }

        private static string ToText(CustomFieldValue x) =>
            x.StringValue
            ?? x.IntValue?.ToString(CultureInfo.InvariantCulture)
            ?? x.DecimalValue?.ToString(CultureInfo.InvariantCulture)
            ?? x.DateTimeValue?.ToString("s", CultureInfo.InvariantCulture)
            ?? x.BoolValue?.ToString()
            ?? x.TimeSpanValue?.ToString()
            ?? "";
    }

    /// <summary>
    /// Setting values: a default for everyone, and values per tenant or user (the EntityId) stored
    /// in the base database.
    /// </summary>
    public class SharedSettingService
    {
        private static readonly Dictionary<string, string> MemoryDefaults = new();
        private readonly IStorage _storage;

        public SharedSettingService(IStorage storage)
        {
            _storage = storage;
        }

        public void Apply(IEnumerable<ISettingSetup> settingSetups, IServiceProvider serviceProvider, IEnvironmentHandler environmentHandler)
        {
            foreach (var setup in settingSetups.OrderBy(x => x.GetSortOrder()))
            {
                foreach (var item in setup.GetSharedSettingsWithDefaultObjectValue(serviceProvider))
                {
                    var json = JsonConvert.SerializeObject(item.DefaultValue);
                    if (item.AddDirectlyToMemory)
                    {
                        lock (MemoryDefaults) MemoryDefaults[item.SharedSetting.Key] = json;
                    }
                    else
                    {
                        Store(item.SharedSetting.Key, null, json, SharedSettingActionType.Add);
                    }
                }
                foreach (var item in setup.GetTenantSharedSettings(serviceProvider, environmentHandler)
                             .Concat(setup.GetUserSharedSettings(serviceProvider, environmentHandler)))
                {
                    Store(item.SettingName, item.EntityId, JsonConvert.SerializeObject(item.Value), item.ActionType);
                }
            }
            _storage.SaveChanges();
        }

        /// <summary>The value for the tenant or user, else the default; null when neither is set.</summary>
        public T GetValue<T>(string key, string entityId)
        {
            var json = _storage.Settings.Where(x => x.Key == key && x.EntityId == entityId).Select(x => x.JsonValue).FirstOrDefault()
                       ?? _storage.Settings.Where(x => x.Key == key && x.EntityId == null).Select(x => x.JsonValue).FirstOrDefault();
            if (json == null)
            {
                lock (MemoryDefaults) MemoryDefaults.TryGetValue(key, out json);
            }
            return json == null ? default : JsonConvert.DeserializeObject<T>(json);
        }

        private void Store(string key, string entityId, string json, SharedSettingActionType actionType)
        {
            var row = _storage.Settings.Local.FirstOrDefault(x => x.Key == key && x.EntityId == entityId)
                      ?? _storage.Settings.FirstOrDefault(x => x.Key == key && x.EntityId == entityId);
            if (row == null)
            {
                _storage.Settings.Add(new Setting { Key = key, EntityId = entityId, JsonValue = json });
            }
            else if (actionType == SharedSettingActionType.Update)
            {
                row.JsonValue = json;
            }
        }
    }
}

namespace PelveTix.Base.Server.Areas.Admin.WebAppServices
{
    public class ApiBasicAuthTenantClientWebAppService
    {
        private readonly IStorage _storage;

        public ApiBasicAuthTenantClientWebAppService(IStorage storage)
        {
            _storage = storage;
        }

        /// <summary>The client with this name and password, or null.</summary>
        public BasicAuthTenantClientModel GetClient(string userName, string password) =>
            _storage.BasicAuthTenantClients.Where(x => x.UserName == userName && x.Password == password)
                .Select(x => new BasicAuthTenantClientModel { UserName = x.UserName, TenantId = x.TenantId, EntityId = x.EntityId })
                .FirstOrDefault();
    }
}

namespace PelveTix.Base.Server.Authorization
{
    public static class BasicAuthHttpContextHelper
    {
        /// <summary>The user name and password of a basic Authorization header, or null.</summary>
        public static (string UserName, string Password)? GetCredentials(HttpContext httpContext)
        {
            if (!AuthenticationHeaderValue.TryParse(httpContext.Request.Headers.Authorization, out var header)
                || !"Basic".Equals(header.Scheme, StringComparison.OrdinalIgnoreCase) || header.Parameter == null)
            {
                return null;
            }
            try
            {
                var text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter));
                var separator = text.IndexOf(':');
                return separator < 0 ? null : (text[..separator], text[(separator + 1)..]);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static BasicAuthTenantClientModel GetUserClient(HttpContext httpContext, ApiBasicAuthTenantClientWebAppService service)
        {
            var credentials = GetCredentials(httpContext);
            return credentials == null ? null : service.GetClient(credentials.Value.UserName, credentials.Value.Password);
        }

        public static string GetUserTenantId(HttpContext httpContext, ApiBasicAuthTenantClientWebAppService service) =>
            GetUserClient(httpContext, service)?.TenantId;
    }
}

namespace PelveTix.Base.Server.Authorization.FiltersAndAttributes
{
    using PelveTix.Base.Server.Authorization;

    /// <summary>Requires the basic credentials of a tenant client; any other caller gets 404.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class BasicAuthRequirementAttribute : Attribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var service = context.HttpContext.RequestServices.GetRequiredService<ApiBasicAuthTenantClientWebAppService>();
            if (BasicAuthHttpContextHelper.GetUserClient(context.HttpContext, service) == null)
            {
                context.Result = new NotFoundResult();
            }
        }
    }

    /// <summary>Requires the one user name and password given.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class SimpleBasicAuthRequirementAttribute : Attribute, IAuthorizationFilter
    {
        private readonly string _userName;
        private readonly string _password;

        public SimpleBasicAuthRequirementAttribute(string userName, string password)
        {
            _userName = userName;
            _password = password;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var credentials = BasicAuthHttpContextHelper.GetCredentials(context.HttpContext);
            if (credentials?.UserName != _userName || credentials?.Password != _password)
            {
                context.HttpContext.Response.Headers.WWWAuthenticate = "Basic";
                context.Result = new UnauthorizedResult();
            }
        }
    }
}

namespace PelveTix.Base.Server.Code.Impersonate
{
    public class ImpersonateBaseFilter
    {
        /// <summary>"First Last (username)".</summary>
        public string GetImpersonateDisplayOutputString(AuthSharedUserBaseModel user, IEnumerable<AuthCustomFieldModel> availableUserCustomFields)
        {
            return $"{user.FirstName} {user.LastName} ({user.UserName})".Trim();
        }
    }
}

namespace PelveTix.Base.Server.Areas.Admin.Models.ViewModels.FileUpload
{
    /// <summary>Options of the host's file attachment panel, which is not part of this stand-in.</summary>
    public class FileActionPanelOptionalSettings
    {
    }
}
