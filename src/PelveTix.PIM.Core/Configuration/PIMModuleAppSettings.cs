/*
 * Pairs a module's name with its settings object, which is typed only as object.
 */
using PelveTix.Shared.Core.Configuration;

namespace PelveTix.PIM.Core.Configuration
{
    public class PIMModuleAppSettings : IModuleAppSettings
    {
        public string Name { get; set; }
        public object Settings { get; set; }
    }
}
