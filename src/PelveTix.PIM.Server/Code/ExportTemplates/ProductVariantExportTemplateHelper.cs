/*
 * Holds two shared static string keys for product variant export; instances hold no state.
 */
namespace PelveTix.PIM.Server.Code.ExportTemplates
{
    public class ProductVariantExportTemplateHelper
    {
        public ProductVariantExportTemplateHelper()
        {
        }

        /// <summary>
        /// These fields are static but not readonly, so any assignment changes them for the whole
        /// process.
        /// </summary>
        public static string Id = "ProductVariantExportServiceId";
        public static string UserNameKey = "ProductVariantUserNameKey";
    }
}
