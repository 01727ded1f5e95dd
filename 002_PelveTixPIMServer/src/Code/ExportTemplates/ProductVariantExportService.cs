using PelveTix.Shared.Core.Models.ExportTemplate;
using PelveTix.Shared.Core.Services.ExportTemplate;

namespace PelveTix.PIM.Server.Code.ExportTemplates;

// SKELETON
public class ProductVariantExportService : IExportTemplateEntityService
{
    public string Id { get; set; } = ProductVariantExportTemplateHelper.Id;
    public string Name { get; set; } = "Product variants";
    public string CustomFieldEntityId { get; set; }
    public List<ExportTemplateEntityProperty> GetAllProperties(string tenantId) => throw new NotImplementedException();
    public List<ExportTemplateDataItem> GetData(List<string> entityIds, List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId) => throw new NotImplementedException();
    public List<ExportTemplateDataItem> GetAllEntitiesData(List<string> customFieldIds, Dictionary<string, string> customParameters, string tenantId) => throw new NotImplementedException();
}
