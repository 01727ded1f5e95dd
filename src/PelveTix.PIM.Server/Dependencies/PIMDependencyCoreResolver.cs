/*
 * Registers the PIM module's services in the dependency injection container. Register first reads
 * AppSettings from a provider built over the registrations made so far. It then adds transient
 * registrations for web app services, domain services, export, tenant migration, file storage,
 * testable data and Excel product import. One account service is added only when the auth mode is
 * AuthInMemoryPIM. Transient means each resolution gets a new instance.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using PelveTix.Auth.Contract.Definitions;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Importers;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Mappers;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Schemas;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport;
using PelveTix.PIM.Core.Data.DataImporters.ExcelImport.Services;
using PelveTix.PIM.Core.Data.TestableData;
using PelveTix.PIM.Core.Services.Catalog;
using PelveTix.PIM.Core.Services.Category;
using PelveTix.PIM.Core.Services.Customer;
using PelveTix.PIM.Core.Services.Product;
using PelveTix.PIM.Core.Services.ProductVariant;
using PelveTix.PIM.Core.Services.TenantMigration;
using PelveTix.PIM.Core.Services.TenantMigrationServices;
using PelveTix.PIM.Core.Services.Vendor;
using PelveTix.PIM.Server.Areas.PIM.WebAppServices;
using PelveTix.PIM.Server.Code.ExportTemplates;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.PIM.Server.Code.Impersonate;
using PelveTix.PIM.Server.Configuration;
using PelveTix.PIM.Server.Configuration.AuthExport;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Services.CustomFieldFile;
using PelveTix.Shared.Core.Services.ExportTemplate;
using PelveTix.Shared.Server.Code.Exporting;
using PelveTix.Shared.Server.Configuration;
using PelveTix.Shared.Server.Dependencies;
using PelveTix.Shared.Server.Services;

namespace PelveTix.PIM.Server.Dependencies
{
    public class PIMDependencyCoreResolver : IDependencyResolver, IConfigSortable
    {

        #region Public Methods and Operators

        public string GetModuleName()
        {
            return nameof(PIM);
        }

        public string GetName()
        {
            return MethodBase.GetCurrentMethod().DeclaringType.Name;
        }

        public double GetSortOrder()
        {
            return 50;
        }

        public void Register(IServiceCollection services, EnvironmentMode environmentMode)
        {
            // This builds a temporary provider only to read AppSettings while registration is
            // still running, and disposes it when Register returns. AppSettings must be registered
            // before this resolver runs, otherwise appSettings is null and the next lines throw.
            using var serviceProvider = services.BuildServiceProvider();
            var appSettings = serviceProvider.GetService<AppSettings>();

            services.AddTransient<IAuthExportRoleEntityService, AuthExportRoleEntityPIMSampleService>();
            // Only in the AuthInMemoryPIM mode does this resolver register an
            // IAccountWebAppService; in any other mode it adds none.
            if (appSettings.AuthSettings.AuthModeType == Shared.Server.Configuration.AuthModeType.AuthInMemoryPIM)
            {
                services.AddTransient<IAccountWebAppService, PIMAccountLocalWebAppService>();
            }
            services.AddTransient<IImpersonateFilter, ImpersonatePIMSampleFilter>();
            services.AddTransient<IDbTransactionHandler, PIMDbTransactionHandler>();
            services.AddTransient<CustomerWebAppService>();
            services.AddTransient<ICustomerService, CustomerService>();
            services.AddTransient<VendorWebAppService>();
            services.AddTransient<IVendorService, VendorService>();
            services.AddTransient<CatalogWebAppService>();
            services.AddTransient<ICatalogService, CatalogService>();
            services.AddTransient<CategoryWebAppService>();
            services.AddTransient<ICategoryService, CategoryService>();
            services.AddTransient<ProductWebAppService>();
            services.AddTransient<IProductService, ProductService>();
            services.AddTransient<ProductVariantWebAppService>();
            services.AddTransient<ProductGetService>();
            services.AddTransient<IProductVariantService, ProductVariantService>();

            // ProductVariantExportService is registered both as itself and as one of four
            // IExportTemplateEntityService implementations, and the two paths give separate
            // instances. Resolving IEnumerable<IExportTemplateEntityService> yields all four in
            // the order added here. Resolving a single IExportTemplateEntityService gives the last
            // one, VendorExportService.
            services.AddTransient<ProductVariantExportService>();
            services.AddTransient<IExportTemplateEntityService, ProductVariantExportService>();
            services.AddTransient<IExportTemplateEntityService, ProductExportService>();
            services.AddTransient<IExportTemplateEntityService, CategoryExportService>();
            services.AddTransient<IExportTemplateEntityService, VendorExportService>();
            services.AddTransient<ExportServiceHelper>();

            services.AddTransient<CategoryProductWebAppService>();
            services.AddTransient<CategoryProductService>();

            // The same pattern applies to PIMTenantMigrationService: it can be injected by its
            // class or as ITenantMigrationService, with a new instance each time.
            services.AddTransient<PIMTenantMigrationService>();
            services.AddTransient<ITenantMigrationService, PIMTenantMigrationService>();
            services.AddTransient<IPIMTenantMigrationDataFetchService, PIMTenantMigrationDataFetchService>();

            services.AddTransient<PIMFileStorageWebAppService>();
            // Makes PIMCustomFieldFileTransformationService, with its six entity-to-transformation
            // pairs, resolvable through ICustomFieldFileTransformationService.
            services.AddTransient<ICustomFieldFileTransformationService, PIMCustomFieldFileTransformationService>();

            services.AddTransient<TestableDataHandler>();
            services.AddTransient<ITestableData, TestableVegetableGrowerData>();

            // The Excel product import parts are registered together. The import service, reader
            // and mapper are resolved by concrete type, and the importer and field schema service
            // by interface.
            services.AddTransient<ProductImportService>();
            services.AddTransient<ExcelProductImportReader>();
            services.AddTransient<ProductImportMapper>();
            services.AddTransient<IProductImportImporter, ProductImportImporter>();
            services.AddTransient<IProductImportExportFieldSchemaService, ProductImportExportFieldSchemaService>();
        }

        public DependencyType GetDependencyType()
        {
            // Reports DependencyType.Company, while the physical file resolver reports
            // DependencyType.PhysicalFile.
            return DependencyType.Company;
        }

        #endregion

    }

}
