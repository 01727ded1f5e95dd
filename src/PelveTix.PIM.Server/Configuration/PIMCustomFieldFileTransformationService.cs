/*
 * Supplies the PIM module's mapping from custom field entities to named file transformations.
 * GetCustomFieldDefinitionFileTransformations pairs six entity definition ids (catalog, category,
 * customer, product, product variant, vendor) with a transformation name each. GetModuleName,
 * GetName and GetSortOrder give the module, name and sort values the class exposes. The class
 * keeps no state, so every call gives the same result.
 */
using System.Collections.Generic;
using System.Reflection;
using PelveTix.Auth.Contract.Definitions;
using PelveTix.PIM.Core.Definitions;
using PelveTix.Shared.Core.Models.CustomFieldFileTransformation;
using PelveTix.Shared.Core.Services.CustomFieldFile;

namespace PelveTix.PIM.Server.Configuration
{
    public class PIMCustomFieldFileTransformationService : ICustomFieldFileTransformationService, IConfigSortable
    {

        #region Public Methods and Operators

        /// <summary>
        /// Returns "Custom", unlike the module's other configuration classes here, which return
        /// "PIM" through nameof(PIM).
        /// </summary>
        public string GetModuleName()
        {
            return "Custom";
        }

        public string GetName()
        {
            // Reflection on the running method gives the declaring class's short name,
            // "PIMCustomFieldFileTransformationService", so the value follows a rename of the
            // class.
            return MethodBase.GetCurrentMethod().DeclaringType.Name;
        }

        public double GetSortOrder()
        {
            // Fixed at 50, the same value as most of the module's other sortable configuration
            // classes.
            return 50;
        }

        public IEnumerable<CustomFieldEntityFileTransformationItem> GetCustomFieldDefinitionFileTransformations()
        {
            // Each entry ties an entity definition id from PIMCoreAppConfigDefinition to a
            // transformation name. A new list is built on every call, so a caller that changes it
            // does not affect later calls.
            var result = new List<CustomFieldEntityFileTransformationItem>()
            {
                new CustomFieldEntityFileTransformationItem
                {
                    CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityCatalogDefinition.CustomFieldEntityDefinitionId,
                    FileTransformationName = "PIMCatalogFiles"
                },
                new CustomFieldEntityFileTransformationItem
                {
                    CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityCategoryDefinition.CustomFieldEntityDefinitionId,
                    FileTransformationName = "PIMCategoryFiles"
                },
                new CustomFieldEntityFileTransformationItem
                {
                    CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityCustomerDefinition.CustomFieldEntityDefinitionId,
                    FileTransformationName = "PIMCustomerFiles"
                },
                new CustomFieldEntityFileTransformationItem
                {
                    CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityProductDefinition.CustomFieldEntityDefinitionId,
                    FileTransformationName = "PIMProductFiles"
                },
                new CustomFieldEntityFileTransformationItem
                {
                    CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityProductVariantDefinition.CustomFieldEntityDefinitionId,
                    FileTransformationName = "PIMProductVariantFiles"
                },
                new CustomFieldEntityFileTransformationItem
                {
                    CustomFieldEntityId = PIMCoreAppConfigDefinition.CustomFieldEntityVendorDefinition.CustomFieldEntityDefinitionId,
                    FileTransformationName = "PIMVendorFiles"
                },
            };

            return result;
        }

        #endregion

    }

}
