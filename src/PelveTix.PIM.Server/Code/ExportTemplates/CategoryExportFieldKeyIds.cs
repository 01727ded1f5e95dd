/*
 * Fixed string keys for the three category fields, internal id, name and description, grouped
 * under a nested Category class.
 */
namespace PelveTix.PIM.Server.Code.ExportTemplates
{
    public static class CategoryExportFieldKeyIds
    {
        public static class Category
        {
            public const string FriendlyId          = "category_internal_id";
            public const string Name                = "category_internal_name";
            public const string Description         = "category_internal_description";
        }
    }
}
