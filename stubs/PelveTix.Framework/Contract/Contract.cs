// Stand-in for the maker's framework (auth contract types the PIM module names); not the real framework.
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using PelveTix.Auth.Contract.Definitions.AppConfigs;

namespace PelveTix.Auth.Contract.Definitions
{
    public interface IConfigSortable
    {
        string GetModuleName();
        string GetName();
        double GetSortOrder();
    }
}

namespace PelveTix.Auth.Contract.Definitions.AppConfigs
{
    /// <summary>Custom field entity a module offers custom fields for, such as a PIM customer.</summary>
    public class CustomFieldEntityDefinition
    {
        public string CustomFieldEntityDefinitionId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Authorization policy that requires one of the given roles.</summary>
    public class PolicyDefinition
    {
        public string Name { get; set; }
        public List<string> Roles { get; set; } = new();
    }

    public interface IAppConfigDefinition
    {
        IEnumerable<PolicyDefinition> GetPolicies();
        IEnumerable<CustomFieldEntityDefinition> GetCustomFieldEntityDefinitions();
    }
}

namespace PelveTix.Auth.Contract.ConfigEntities
{
    public interface IConfigEntities
    {
        IEnumerable<PolicyDefinition> Policies { get; }
        IEnumerable<CustomFieldEntityDefinition> CustomFieldEntityDefinitions { get; }
    }
}

namespace PelveTix.Auth.Contract.ConfigEntities.Applications
{
    public class ApplicationConfig
    {
        public string ApplicationId { get; set; }
        public string Name { get; set; }
    }
}

namespace PelveTix.Auth.Contract.Types
{
    /// <summary>The upper-case names are the import schema's names for the same data types.</summary>
    public enum CustomFieldDataType
    {
        String,
        Int,
        Decimal,
        DateTime,
        Bool,
        TimeSpan,
        Date,
        STRING_WITH_SPECIAL_CHARS = String,
        NUMBER = Int,
        DECIMAL = Decimal,
        DATETIME = DateTime,
        BOOLEAN = Bool,
        TIME = TimeSpan,
        DATE = Date
    }

    /// <summary>DropDown and MultiDropDown are the import schema's names for the list types.</summary>
    public enum CustomFieldType
    {
        Text,
        ListSingle,
        ListMultiple,
        DropDown = ListSingle,
        MultiDropDown = ListMultiple
    }
}

namespace PelveTix.Auth.Contract.Models
{
    using PelveTix.Auth.Contract.Types;

    public class AuthCustomFieldAdditionalSettingsItem
    {
        public string Key { get; set; }
        public string JsonValue { get; set; }
        public string AssemblyQualifiedValueName { get; set; }
    }

    public class AuthCustomFieldAdditionalSettings
    {
        public List<AuthCustomFieldAdditionalSettingsItem> Items { get; set; } = new();
    }

    public class AuthCustomFieldModel
    {
        public string CustomFieldId { get; set; }
        public string Title { get; set; }
        public string FieldKey { get; set; }
        public CustomFieldDataType DataType { get; set; }
        public CustomFieldType FieldType { get; set; }
        public bool ReadOnly { get; set; }
        public string OptionValuesJson { get; set; }
        public AuthCustomFieldAdditionalSettings AdditionalSettings { get; set; } = new();
    }

    public class AuthSharedUserBaseModel
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string TenantId { get; set; }
        public List<string> Roles { get; set; } = new();
    }
}

namespace PelveTix.Auth.Contract.Attributes
{
    /// <summary>Lets a request through only when its user has at least the given number of claims of a type.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class ClaimRequirementAttribute : Attribute, IAuthorizationFilter
    {
        private readonly string _claimType;
        private readonly int _minimumCount;

        public ClaimRequirementAttribute(string claimType, int minimumCount)
        {
            _claimType = claimType;
            _minimumCount = minimumCount;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            ClaimsPrincipal user = context.HttpContext.User;
            if (user.Identity?.IsAuthenticated != true)
            {
                context.Result = new UnauthorizedResult();
            }
            else if (user.Claims.Count(x => x.Type == _claimType) < _minimumCount)
            {
                context.Result = new StatusCodeResult(403);
            }
        }
    }
}
