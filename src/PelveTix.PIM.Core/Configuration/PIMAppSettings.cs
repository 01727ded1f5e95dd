/*
 * Typed shape of the PIM settings file: an optional ERP section that holds a mode string and an
 * API domain string, both nullable.
 */
namespace PelveTix.PIM.Core.Configuration
{
    public class PIMErpSettings
    {
        public string? Mode { get; set; }
        public string? ApiDomain { get; set; }
    }

    /// <summary>The PIM settings file (pimsettings.json).</summary>
    public class PIMAppSettings
    {
        public PIMErpSettings? ErpSettings { get; set; }
    }
}
