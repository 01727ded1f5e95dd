using PelveTix.Shared.Core.Configuration;

namespace PelveTix.PIM.Core.Configuration
{
    public static class PIMAppSettingsHelper
    {
        /// <summary>Reads pimsettings.json and its environment variant from the program's folder.</summary>
        public static PIMAppSettings GetPIMAppSettings() => SettingsHelper.GetModuleSettings<PIMAppSettings>();
    }
}
