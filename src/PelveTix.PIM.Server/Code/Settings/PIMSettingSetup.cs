/*
 * Supplies PIM setting values in three groups. Global defaults for the ERP mode, ERP domain and
 * test data name come from the ERP section of PIMAppSettings, or from the setting definitions'
 * example values when that section is absent. Tenant settings are produced only outside
 * production: two fixed test tenants and the demo tenant. The two test tenants share one
 * file-attachment settings object. No user settings are supplied.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using PelveTix.Auth.Contract.Definitions;
using PelveTix.PIM.Core.Configuration;
using PelveTix.PIM.Core.Definitions;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Definitions;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Models.FileAttachment;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Types;

namespace PelveTix.PIM.Server.Code.Settings
{
  /// <summary>
  /// Use this class to override / configure all kind of settings that are used
  /// </summary>
  public class PIMSettingSetup : ISettingSetup, IConfigSortable
  {
    public string GetModuleName()
    {
      return "PIM";
    }

    public string GetName()
    {
      return MethodBase.GetCurrentMethod().DeclaringType.Name;
    }

    public double GetSortOrder()
    {
      return 50;
    }

    /// <summary>
    /// Returns the list of app setting PIMSettings that you add default value to
    /// </summary>
    /// <param name="serviceProvider"></param>
    /// <returns></returns>
    public IEnumerable<SharedSettingWithDefaultValue> GetSharedSettingsWithDefaultObjectValue(IServiceProvider serviceProvider)
    {
      // PIMAppSettings is expected to be registered in the container, because its ErpSettings
      // property is read directly below.
      var settings = serviceProvider.GetService<PIMAppSettings>();
      // The definitions' example values act as fallbacks; the as-cast yields null if an example
      // value is not a string.
      var erpMode = PIMSettingsDefinition.Erp.ApiServiceMode.ExampleValue as string;
      var erpDomain = PIMSettingsDefinition.Erp.ApiDomain.ExampleValue as string;

      // When an ERP section exists, mode and domain are both taken from it together, even if one
      // of them is null there.
      if (settings.ErpSettings != null)
      {
        erpMode = settings.ErpSettings.Mode;
        erpDomain = settings.ErpSettings.ApiDomain;
      }

      // All three defaults are flagged AddDirectlyToMemory; the test data name defaults to an
      // empty string.
      var res = new List<SharedSettingWithDefaultValue>()
      {
        new SharedSettingWithDefaultValue
        {
          SharedSetting = PIMSettingsDefinition.Erp.ApiServiceMode,
          DefaultValue = erpMode,
          AddDirectlyToMemory = true
        },
        new SharedSettingWithDefaultValue
        {
          SharedSetting = PIMSettingsDefinition.Erp.ApiDomain,
          DefaultValue = erpDomain,
          AddDirectlyToMemory = true
        },
        new SharedSettingWithDefaultValue
        {
          SharedSetting = PIMSettingsDefinition.TestData.TestableDataName,
          DefaultValue = "",
          AddDirectlyToMemory = true
        },
      };

      return res;
    }

    public IEnumerable<SharedSettingWithValue> GetUserSharedSettings(IServiceProvider serviceProvider, IEnvironmentHandler environmentHandler)
    {
      // A new empty list is returned on every call, so no per-user settings are seeded.
      return new List<SharedSettingWithValue>();
    }

    public IEnumerable<SharedSettingWithValue> GetTenantSharedSettings(IServiceProvider serviceProvider, IEnvironmentHandler environmentHandler)
    {
      var res = new List<SharedSettingWithValue>();

      // Add is the action given to every test-tenant entry built in the non-production branch.
      var actionType = SharedSettingActionType.Add;

      // In this branch no entries are created, so production returns an empty list.
      if (environmentHandler.EnvironmentMode == EnvironmentMode.Production)
      {
        // Nothing is added on production
        actionType = SharedSettingActionType.Update;
      }
      else
      {
        // Built once and assigned to both test tenants' attachment entries, so the two tenants
        // hold the same instance.
        var fileAttachmentComponentSettings = CreateFileAttachmentComponentSettings();

        // Vegetable grower tenant
        var tenant = "VGTEST_PelveTix_Tenant_VegetableGrower";
        // Each test tenant gets five entries keyed by its tenant id as EntityId: test data name,
        // menu colour, logo path, system name and attachment settings.
        res.Add(new SharedSettingWithValue { SettingName = PIMSettingsDefinition.TestData.TestableDataName.Key, EntityId = tenant, Value = "VegetableGrower", ActionType = actionType });
        res.Add(new SharedSettingWithValue { SettingName = SharedSettingsDefinition.Theme.MenuBackgroundColor.Key, EntityId = tenant, Value = "#61A325", ActionType = actionType });
        res.Add(new SharedSettingWithValue { SettingName = SharedSettingsDefinition.Theme.MenuLogoTypePath.Key, EntityId = tenant, Value = "/pim/logo-vegetablegrower.png", ActionType = actionType });
        res.Add(new SharedSettingWithValue { SettingName = SharedSettingsDefinition.Theme.MenuSystemName.Key, EntityId = tenant, Value = "Vegetable Grower Test Company", ActionType = actionType });
        res.Add(new SharedSettingWithValue { SettingName = SharedSettingsDefinition.Feature.FileStorageAttachmentComponentSettings.Key, EntityId = tenant, Value = fileAttachmentComponentSettings, ActionType = actionType });


        // Flower grower tenant
        tenant = "FGTEST_PelveTix_Tenant_FlowerGrower";
        // The same five keys are filled with flower-grower values; the tenant variable is
        // reassigned so EntityId follows it.
        res.Add(new SharedSettingWithValue { SettingName = PIMSettingsDefinition.TestData.TestableDataName.Key, EntityId = tenant, Value = "FlowerGrower", ActionType = actionType });
        res.Add(new SharedSettingWithValue { SettingName = SharedSettingsDefinition.Theme.MenuBackgroundColor.Key, EntityId = tenant, Value = "#FF00FF", ActionType = actionType });
        res.Add(new SharedSettingWithValue { SettingName = SharedSettingsDefinition.Theme.MenuLogoTypePath.Key, EntityId = tenant, Value = "/pim/logo-flowergrower.png", ActionType = actionType });
        res.Add(new SharedSettingWithValue { SettingName = SharedSettingsDefinition.Theme.MenuSystemName.Key, EntityId = tenant, Value = "Flower Grower Test Company", ActionType = actionType });
        res.Add(new SharedSettingWithValue { SettingName = SharedSettingsDefinition.Feature.FileStorageAttachmentComponentSettings.Key, EntityId = tenant, Value = fileAttachmentComponentSettings, ActionType = actionType });


        // The demo tenant's id comes from the shared test data helper. It receives only the test
        // data name, which points it at the vegetable grower data.
        tenant = SharedAuthTestDataHelper.GetTenant_Demo().TenantId;
        res.Add(new SharedSettingWithValue { SettingName = PIMSettingsDefinition.TestData.TestableDataName.Key, EntityId = tenant, Value = "VegetableGrower", ActionType = actionType });
      }

      return res;
    }


    /// <summary>
    /// Sets file-storage grouping, a tooltip list with file filters switched on, and seven tooltip
    /// column titles kept in the listed order.
    /// </summary>
    private static FileAttachmentComponentSettings CreateFileAttachmentComponentSettings()
    {
      var fileAttachmentComponentSettings = new FileAttachmentComponentSettings()
      {
        GroupType = Shared.Core.Types.FileAttachmentGroupTypeEnum.FileStorageType,
        ListType = Shared.Core.Types.FileAttachmentListTypeEnum.Tooltip,
        ActivateFileFilters = true,
        DisplayTooltipSettings = new DisplayTooltipSettings()
        {
          HtmlTitleDefinitions = new[]
          {
            "File name",
            "File storage type",
            "Size in Mbytes",
            "Image size",
            "Num of dependencies",
            "UserId",
            "Created"
          }
        }
      };
      return fileAttachmentComponentSettings;
    }
  }
}
