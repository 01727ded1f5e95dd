/*
 * Exposes a static string identifier named for the category export service.
 */
namespace PelveTix.PIM.Server.Code.ExportTemplates
{

    public class CategoryExportTemplateHelper 
    {
        public static string Id = "CategoryExportServiceId";
    }
}
