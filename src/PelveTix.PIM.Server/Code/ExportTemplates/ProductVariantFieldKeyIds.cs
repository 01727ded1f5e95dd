/*
 * Fixed string keys for the internal id, name and description of a product variant, grouped under
 * a nested ProductVariant class.
 */
namespace PelveTix.PIM.Server.Code.ExportTemplates
{
    public static class ProductVariantFieldKeyIds
    {
        public static class ProductVariant
        {
            public const string FriendlyId = "productvariant_internal_id";
            public const string Name = "productvariant_internal_name";
            public const string Description = "productvariant_internal_description";
        }
    }
}
