/*
 * Defines constant string keys for product fields, grouped in a nested Product class.
 */
namespace PelveTix.PIM.Server.Code.ExportTemplates;

public static class ProductExportFieldKeyIds
{
	public static class Product
	{

		/// <summary>
		/// As const fields, these values are copied into referencing assemblies when those
		/// assemblies compile.
		/// </summary>
		public const string Id = "product_internal_id";
		public const string Name = "product_internal_name";
		public const string Description = "product_internal_description";
	}
}
