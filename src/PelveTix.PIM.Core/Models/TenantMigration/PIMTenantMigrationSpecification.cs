/*
 * Builds the PIM part of a tenant migration export: one collection for each entity kind plus two
 * link collections, customers to catalogs and catalogs to product variants. WithExportData stamps
 * the version and generation time, asks the optional filter which kinds to include, and fills each
 * included collection from the data fetch service for one tenant. Kinds left out keep the empty
 * lists the constructor creates.
 */
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Services.TenantMigration;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Models.TenantMigration;

namespace PelveTix.PIM.Core.Models.TenantMigration;

public class PIMTenantMigrationSpecification : TenantMigrationSpecificationBaseModel
{
	/// <summary>
	/// Every collection starts as an empty list, so a kind that WithExportData skips is exported as
	/// empty rather than null.
	/// </summary>
	public PIMTenantMigrationSpecification()
	{
		Customers = new List<PIM_CustomerMigrationModel>();
		Vendors = new List<PIM_VendorMigrationModel>();
		Categories = new List<PIM_CategoryMigrationModel>();
		Catalogs = new List<PIM_CatalogMigrationModel>();
		Products = new List<PIM_ProductMigrationModel>();
		ProductVariants = new List<PIM_ProductVariantMigrationModel>();
		CatalogProductVariants = new List<PIM_CatalogProductVariantMigrationModel>();
		CustomerCatalogs = new List<PIM_CustomerCatalogMigrationModel>();
	}

	public ICollection<PIM_CustomerMigrationModel> Customers { get; set; }
	public ICollection<PIM_VendorMigrationModel> Vendors { get; set; }
	public ICollection<PIM_CategoryMigrationModel> Categories { get; set; }
	public ICollection<PIM_CatalogMigrationModel> Catalogs { get; set; }
	public ICollection<PIM_ProductMigrationModel> Products { get; set; }
	public ICollection<PIM_ProductVariantMigrationModel> ProductVariants { get; set; }
	public ICollection<PIM_CatalogProductVariantMigrationModel> CatalogProductVariants { get; set; }
	public ICollection<PIM_CustomerCatalogMigrationModel> CustomerCatalogs { get; set; }

	public static PIMTenantMigrationSpecification WithExportData(IPIMTenantMigrationDataFetchService dataService, string tenantId, string version, DateTime generatedTimeStamp, TenantMigrationExportFilter? filter, SharedIdHelper idHelper)
	{
		var model = new PIMTenantMigrationSpecification
		{
			Version = version,
			GeneratedTimeStamp = generatedTimeStamp
		};

		// With no filter every flag is true and all kinds are exported; otherwise the filter is
		// asked using the name the id helper gives each definition type.
		var exportCustomer = filter?.CheckExport(idHelper.GetName<PIMIdDefinition.Customer>()) ?? true;
		var exportVendor = filter?.CheckExport(idHelper.GetName<PIMIdDefinition.Vendor>()) ?? true;
		var exportCategory = filter?.CheckExport(idHelper.GetName<PIMIdDefinition.Category>()) ?? true;
		var exportCatalog = filter?.CheckExport(idHelper.GetName<PIMIdDefinition.Catalog>()) ?? true;
		var exportProduct = filter?.CheckExport(idHelper.GetName<PIMIdDefinition.Product>()) ?? true;
		var exportProductVariant = filter?.CheckExport(idHelper.GetName<PIMIdDefinition.ProductVariant>()) ?? true;

		if (exportCustomer) model.Customers = dataService.GetCustomers(tenantId);
		if (exportVendor) model.Vendors = dataService.GetVendors(tenantId);
		if (exportCategory) model.Categories = dataService.GetCategories(tenantId);
		if (exportCatalog) model.Catalogs = dataService.GetCatalogs(tenantId);
		if (exportProduct) model.Products = dataService.GetProducts(tenantId);
		if (exportProductVariant) model.ProductVariants = dataService.GetProductVariants(tenantId);
		// A link collection is fetched only when both of its sides are exported; for example, with
		// catalogs filtered out, CustomerCatalogs and CatalogProductVariants both stay empty even
		// if customers and variants are exported.
		if (exportCustomer && exportCatalog)
		{
			model.CustomerCatalogs = dataService.GetCustomerCatalogs(tenantId);
		}
		if (exportCatalog && exportProductVariant)
		{
			model.CatalogProductVariants = dataService.GetCatalogProductVariants(tenantId);
		}

		return model;
	}
}
