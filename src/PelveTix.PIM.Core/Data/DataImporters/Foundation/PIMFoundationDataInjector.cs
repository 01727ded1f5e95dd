/*
 * For every allowed tenant and every registered IExportTemplateEntityService, adds a default
 * export template for each pair whose id is not yet in storage. The template's properties come
 * from the service's non-custom properties, reduced to id and name and stored as JSON. One
 * SaveChanges at the end writes the additions for all tenants at once.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PelveTix.Base.Core.Data;
using PelveTix.Base.Core.Data.Entities;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Models.ExportTemplate;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Core.Services.ExportTemplate;

namespace PelveTix.PIM.Core.Data.DataImporters.Foundation
{
    /// <summary>
    /// Gives every tenant one default export template per PIM export service, holding the
    /// service's own fields (no custom fields). Runs in every environment; a template that exists,
    /// deleted or not, is left as it is.
    /// </summary>
    public class PIMFoundationDataInjector : IFoundationDataInjector
    {
        /// <summary>
        /// Deterministic id: for example, tenant T1 and service Products give
        /// T1_PIM_ExportTemplate_Products. The existence check depends on this id, so the ids of
        /// the export services must be distinct.
        /// </summary>
        public static string GetDefaultExportTemplateId(string tenantId, string exportServiceId) => $"{tenantId}_PIM_ExportTemplate_{exportServiceId}";

        public void Inject(IServiceProvider serviceProvider)
        {
            var storage = serviceProvider.GetRequiredService<IStorage>();
            var now = serviceProvider.GetRequiredService<IDateTimeProvider>().Now();
            // Materialized once, so the same list of services is reused for each tenant.
            var exportServices = serviceProvider.GetServices<IExportTemplateEntityService>().ToList();
            foreach (var tenantId in serviceProvider.GetRequiredService<IAllowedTenantService>().GetAllowedTenantIds())
            {
                // One query per tenant fetches the existing template ids, and the Contains check
                // below then runs in memory against that list.
                var existingIds = storage.ExportTemplates.Where(x => x.TenantId == tenantId).Select(x => x.ExportTemplateId).ToList();
                foreach (var exportService in exportServices.Where(x => !existingIds.Contains(GetDefaultExportTemplateId(tenantId, x.Id))))
                {
                    // Each template is built from the service's own properties for this tenant at
                    // the time of the run.
                    var items = exportService.GetAllProperties(tenantId).Where(x => !x.IsCustomField)
                        .Select(x => new ExportTemplateJsonItem { Id = x.Id, Name = x.Name }).ToList();
                    storage.ExportTemplates.Add(new ExportTemplate
                    {
                        ExportTemplateId = GetDefaultExportTemplateId(tenantId, exportService.Id),
                        TenantId = tenantId,
                        EntityId = exportService.Id,
                        Name = $"{exportService.Name} (default)",
                        CreatedUtc = now,
                        PropertiesReadableJson = JsonConvert.SerializeObject(items)
                    });
                }
            }
            storage.SaveChanges();
        }
    }
}
