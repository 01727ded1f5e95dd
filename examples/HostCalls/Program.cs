// The host's stand-in caller: it does the framework's part for the PIM calls that only the host makes (tenant migration, export template data, GDPR run, ERP sync dates, impersonation/file/role services).
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Services.Catalog;
using PelveTix.PIM.Core.Services.Category;
using PelveTix.PIM.Core.Services.Customer;
using PelveTix.PIM.Core.Services.Product;
using PelveTix.PIM.Core.Services.ProductVariant;
using PelveTix.PIM.Core.Services.TenantMigrationServices;
using PelveTix.PIM.Core.Services.Vendor;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Models.TenantMigration;
using PelveTix.Shared.Core.Services.CustomFieldFile;
using PelveTix.Shared.Core.Services.ExportTemplate;
using PelveTix.Shared.Server.Code.Exporting;
using PelveTix.Shared.Server.Configuration;
using PelveTix.Shared.Server.Services;

// Every command reads args[1], so fewer than two arguments prints the usage text and exits before
// the host is built.
if (args.Length < 2)
{
    Console.WriteLine("""
        Run from src/PelveTix.PIM.Server after the program has started there once:
          info <tenant> | export <tenant> <file> [--no-catalogs] | import <file> <tenant> | exterminate <tenant>
          exportdata <tenant> [<exportServiceId> <entityId>...] | anonymize <days> | syncdates <tenant> | hostservices <tenant>
        """);
    return;
}

// The program's own host and services (same settings and data/ folder); the web server is not started.
using var host = PelveTix.PIM.Server.Program.CreateHostBuilder(Array.Empty<string>()).Build();
// Services are resolved from a scope so that scoped registrations work here as they would inside a
// request; they are disposed with the scope when the program ends.
using var scope = host.Services.CreateScope();
var services = scope.ServiceProvider;
var migration = services.GetRequiredService<PIMTenantMigrationService>();
// Strings are printed as they are and anything else as indented JSON, so messages, service results
// and anonymous objects all go through the same call.
void Print(object value) => Console.WriteLine(value as string ?? JsonConvert.SerializeObject(value, Formatting.Indented));

// args[0] picks the command by exact, case-sensitive match; any other word reaches default.
switch (args[0])
{
    case "info":
        Print(migration.GetInfo(args[1]));
        break;
    case "export":
        // An empty filter exports every entity type; the flag adds the catalog entity's name to
        // the excluded list. The flag is found at any position, as in "export t1 out.json
        // --no-catalogs".
        var filter = new TenantMigrationExportFilter();
        if (args.Contains("--no-catalogs"))
        {
            filter.ExcludedEntityNames.Add(services.GetRequiredService<SharedIdHelper>().GetName<PIMIdDefinition.Catalog>());
        }
        // The exported text is written to the file named by args[2], replacing any file already
        // there.
        File.WriteAllText(args[2], migration.Export(args[1], filter));
        Print($"Exported {args[1]} to {args[2]}");
        break;
    case "import":
        // Arguments come file first, then tenant, the reverse of export; the import's result is
        // printed.
        Print(migration.Import(args[2], File.ReadAllText(args[1])));
        break;
    case "exterminate":
        migration.Exterminate(args[1]);
        // The tenant's info is printed after the deletion so that what remains of it can be seen.
        Print(migration.GetInfo(args[1]));
        break;
    // This case must stay above the unguarded one: "exportdata t1 svc 5 7" resolves service svc
    // and fetches entities 5 and 7 only, while "exportdata t1 svc" has three arguments and falls
    // through to dump every service.
    case "exportdata" when args.Length > 3:
        var resolver = services.GetRequiredService<IExportTemplateEntityServiceResolver>();
        var service = resolver.ResolveById(args[2]);
        // Only the ids of custom-field properties are passed on, with an empty dictionary for the
        // last map argument.
        var customFieldIds = service.GetAllProperties(args[1]).Where(x => x.IsCustomField).Select(x => x.Id).ToList();
        Print(service.GetData(args.Skip(3).ToList(), customFieldIds, new Dictionary<string, string>(), args[1]));
        break;
    case "exportdata":
        // Each registered export service prints one JSON block with its id, name, properties and
        // the data of all its entities for the tenant.
        foreach (var exportService in services.GetServices<IExportTemplateEntityService>())
        {
            var properties = exportService.GetAllProperties(args[1]);
            var ids = properties.Where(x => x.IsCustomField).Select(x => x.Id).ToList();
            Print(new { exportService.Id, exportService.Name, Properties = properties, Data = exportService.GetAllEntitiesData(ids, new Dictionary<string, string>(), args[1]) });
        }
        break;
    case "anonymize":
        // int.Parse throws on text that is not a whole number, so "anonymize 30" works and
        // "anonymize 30d" stops the program.
        await services.GetRequiredService<ICustomerService>().AnonymizeItemsAsync(int.Parse(args[1]));
        Print($"Anonymized customers deleted more than {args[1]} days ago");
        break;
    case "syncdates":
        // The six sync dates are awaited one after another and printed together under one object.
        Print(new
        {
            Customers = await services.GetRequiredService<ICustomerService>().GetLatestSyncDateAsync(args[1]),
            Vendors = await services.GetRequiredService<IVendorService>().GetLatestSyncDateAsync(args[1]),
            Catalogs = await services.GetRequiredService<ICatalogService>().GetLatestSyncDateAsync(args[1]),
            Categories = await services.GetRequiredService<ICategoryService>().GetLatestSyncDateAsync(args[1]),
            Products = await services.GetRequiredService<IProductService>().GetLatestSyncDateAsync(args[1]),
            ProductVariants = await services.GetRequiredService<IProductVariantService>().GetLatestSyncDateAsync(args[1])
        });
        break;
    case "hostservices":
        var impersonateFilter = services.GetRequiredService<IImpersonateFilter>();
        // Users from every in-memory auth test data entry are flattened, kept for the tenant only
        // and typed as the base user model.
        var users = services.GetRequiredService<ConfigurationItemsContainer>().AuthInMemoryTestDataList
            .SelectMany(x => x.GetUsers()).Where(x => x.TenantId == args[1]).ToList<PelveTix.Auth.Contract.Models.AuthSharedUserBaseModel>();
        var roleEntityService = services.GetRequiredService<IAuthExportRoleEntityService>();
        Print(new
        {
            ImpersonateUsers = impersonateFilter.Filter(new ImpersonateFilterParams { ActiveUsers = users })
                .Select(x => impersonateFilter.GetImpersonateDisplayOutputString(x, [])),
            FileTransformations = services.GetServices<ICustomFieldFileTransformationService>().SelectMany(x => x.GetCustomFieldDefinitionFileTransformations()),
            RoleEntities = roleEntityService.GetRoleEntitiesToExport(),
            roleEntityService.RoleIdToConnectTheEntitiesTo
        });
        break;
    default:
        // An unknown command is only printed, so the program still ends normally.
        Print($"Unknown command {args[0]}");
        break;
}
