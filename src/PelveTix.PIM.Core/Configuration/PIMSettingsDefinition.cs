/*
 * Declares the shared setting definitions that PIM reads, grouped by area, and each one pairs a
 * dotted key with a second string value.
 */
using PelveTix.Shared.Core.Definitions;

namespace PelveTix.PIM.Core.Configuration
{
    public static class PIMSettingsDefinition
    {
        public static class Erp
        {
            public static readonly SharedSettingDefinition ApiServiceMode = new("PIM.Erp.ApiServiceMode", "Disabled");
            public static readonly SharedSettingDefinition ApiDomain = new("PIM.Erp.ApiDomain", "http://localhost");
        }

        /// <summary>
        /// PIMTestDataSetup reads TestableDataName through its Key once for each allowed tenant, so
        /// each tenant can name its own test data.
        /// </summary>
        public static class TestData
        {
            /// <summary>The ITestableData a tenant's test data is loaded from, by its Name.</summary>
            public static readonly SharedSettingDefinition TestableDataName = new("PIM.TestData.TestableDataName", "VegetableGrower");
        }
    }
}
