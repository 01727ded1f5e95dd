/*
 * Exposes one public static string identifier; instances carry no state of their own.
 */
namespace PelveTix.PIM.Server.Code.ExportTemplates
{
    public class VendorExportTemplateHelper
    {
        public VendorExportTemplateHelper()
        {
        }

        public static string Id = "VendorExportServiceId";
    }
}
