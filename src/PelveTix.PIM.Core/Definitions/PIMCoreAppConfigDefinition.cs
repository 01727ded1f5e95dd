/*
 * Declares the PIM module's app configuration: GetPolicies builds one admin policy tied to a
 * single role, and GetCustomFieldEntityDefinitions returns the six entity kinds that may carry
 * custom fields.
 */
using PelveTix.Auth.Contract.Definitions.AppConfigs;

namespace PelveTix.PIM.Core.Definitions
{
    /// <summary>
    /// The PIM's custom field entities and its admin policy, which the PIM_Admin role meets.
    /// </summary>
    public class PIMCoreAppConfigDefinition : IAppConfigDefinition
    {
        public const string AdminPolicy = "PelveTix_PIM_Policy_Admin";
        public const string AdminRole = "PIM_Admin";

        /// <summary>
        /// These static instances are returned on every call, so all callers share the same
        /// objects; the public fields also let other code refer to one definition directly.
        /// </summary>
        public static readonly CustomFieldEntityDefinition CustomFieldEntityCustomerDefinition = new() { CustomFieldEntityDefinitionId = "PIM_Customer", Name = "Customer" };
        public static readonly CustomFieldEntityDefinition CustomFieldEntityVendorDefinition = new() { CustomFieldEntityDefinitionId = "PIM_Vendor", Name = "Vendor" };
        public static readonly CustomFieldEntityDefinition CustomFieldEntityCatalogDefinition = new() { CustomFieldEntityDefinitionId = "PIM_Catalog", Name = "Catalog" };
        public static readonly CustomFieldEntityDefinition CustomFieldEntityCategoryDefinition = new() { CustomFieldEntityDefinitionId = "PIM_Category", Name = "Category" };
        public static readonly CustomFieldEntityDefinition CustomFieldEntityProductDefinition = new() { CustomFieldEntityDefinitionId = "PIM_Product", Name = "Product" };
        public static readonly CustomFieldEntityDefinition CustomFieldEntityProductVariantDefinition = new() { CustomFieldEntityDefinitionId = "PIM_ProductVariant", Name = "Product variant" };

        public IEnumerable<PolicyDefinition> GetPolicies()
        {
            // A fresh policy is built on each call; the collection initializer calls Add on the
            // Roles collection that PolicyDefinition already holds, so that collection must exist.
            return new[] { new PolicyDefinition { Name = AdminPolicy, Roles = { AdminRole } } };
        }

        public IEnumerable<CustomFieldEntityDefinition> GetCustomFieldEntityDefinitions()
        {
            return new[]
            {
                CustomFieldEntityCustomerDefinition, CustomFieldEntityVendorDefinition, CustomFieldEntityCatalogDefinition,
                CustomFieldEntityCategoryDefinition, CustomFieldEntityProductDefinition, CustomFieldEntityProductVariantDefinition
            };
        }
    }
}
