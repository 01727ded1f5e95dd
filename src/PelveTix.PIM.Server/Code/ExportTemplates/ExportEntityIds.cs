/*
 * Holds constant string keys for the internal id, name and description of categories and products,
 * nested per entity.
 */
namespace PelveTix.PIM.Server.Code.ExportTemplates;

public static class ExportEntityIds
{
    public static class Category
    {
        /// <summary>
        /// Keys carry their entity prefix, so Category.Id and Product.Id stay distinct strings
        /// despite matching member names.
        /// </summary>
        public const string Id = "category_internal_id";
        public const string Name = "category_internal_name";
        public const string Description = "category_internal_description";
    }

    public static class Product
    {
        public const string Id = "product_internal_id";
        public const string Name = "product_internal_name";
        public const string Description = "product_internal_description";
    }
}
