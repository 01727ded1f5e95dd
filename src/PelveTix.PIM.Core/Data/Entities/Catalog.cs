/*
 * Catalog entity: descriptive fields, an entry-source tag, a sync time, three export template ids,
 * and the link rows that tie the catalog to customers and product variants.
 */
using PelveTix.Shared.Core.Data;

namespace PelveTix.PIM.Core.Data.Entities
{
    public class Catalog : BaseEntity
    {
        public Catalog()
        {
        }

        public Catalog(string tenantId) : base(tenantId)
        {
        }

        public string CatalogId { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }
        public string? FriendlyId { get; set; }
        public string? ExternalId { get; set; }
        public DataEntrySource DataEntrySource { get; set; }
        public DateTime? SyncDateUtc { get; set; }
        /// <summary>The export template of the catalog's product variants.</summary>
        public string? ExportTemplateId { get; set; }
        /// <summary>
        /// Like ExportTemplateId, these are plain string columns with no foreign key in the
        /// migration.
        /// </summary>
        public string? ProductExportTemplateId { get; set; }
        public string? CategoryExportTemplateId { get; set; }
        /// <summary>
        /// Both link collections start as empty lists, and deleting a catalog row cascades to its
        /// link rows.
        /// </summary>
        public virtual ICollection<CustomerCatalog> CustomersCatalogs { get; set; } = new List<CustomerCatalog>();
        public virtual ICollection<CatalogProductVariant> CatalogProductVariants { get; set; } = new List<CatalogProductVariant>();
    }
}
