/*
 * Serves the catalog screens: reads, saves, and the linking of customers and product variants to a
 * catalog. Every read is limited to one tenant's rows where DeletedUtc is null, and every query
 * stays an IQueryable until it is ordered. After that, rows are converted in memory by
 * PIMEntityConverter. Saves build a CatalogUpdateModel and hand it to ICatalogService, generating
 * a new id only when adding. AddCustomers and AddProductVariants change the catalog's link
 * collections one id at a time and collect an error for each id they skip. They call SaveChanges
 * once at the end, so valid ids are kept even when other ids fail.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using PelveTix.Base.Core.Data;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.Catalog;
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.PIM.Core.Services.Catalog;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Catalog;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Customer;
using PelveTix.PIM.Server.Code.ExportTemplates;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

/// <summary>
/// What the catalog screens read, always from one tenant's live rows, their saves through
/// ICatalogService, and the customer and variant links, which that service only removes.
/// </summary>
public class CatalogWebAppService
{
    /// <summary>
    /// This message is returned alone when the catalog is missing, and added after each per-id
    /// failure message.
    /// </summary>
    private const string NotFoundError = "Entity could not be found, or it might have been deleted";

    private readonly IPIMStorage _storage;
    private readonly IStorage _baseStorage;
    private readonly ICatalogService _catalogService;
    private readonly SharedIdHelper _idHelper;
    private readonly IDateTimeProvider _dateTimeProvider;

    public CatalogWebAppService(IPIMStorage storage, IStorage baseStorage, ICatalogService catalogService, SharedIdHelper idHelper, IDateTimeProvider dateTimeProvider)
    {
        _storage = storage;
        _baseStorage = baseStorage;
        _catalogService = catalogService;
        _idHelper = idHelper;
        _dateTimeProvider = dateTimeProvider;
    }

    /// <summary>
    /// The catalogs whose name or id contains the query, ignoring case; all of them for an empty
    /// query.
    /// </summary>
    public List<CatalogGetModel> GetList(string tenantId, string? searchQuery)
    {
        // Only the tenant's catalogs that have not been soft-deleted are read; filters added later
        // narrow this same query.
        var catalogs = _storage.Catalogs.Where(x => x.TenantId == tenantId && x.DeletedUtc == null);
        if (!string.IsNullOrEmpty(searchQuery))
        {
            var search = searchQuery.ToLower();
            // Both sides are lowercased, so the search ignores case. A null FriendlyId counts as
            // "". For example, "Sum" becomes "sum", which matches the name "Summer Range" or the
            // id "SUM-01".
            catalogs = catalogs.Where(x => x.Name.ToLower().Contains(search) || (x.FriendlyId ?? "").ToLower().Contains(search));
        }
        // AsEnumerable ends the query after ordering, so the converter runs on the loaded rows and
        // not as part of the query.
        return catalogs.OrderBy(x => x.Name).AsEnumerable().Select(x => PIMEntityConverter.CatalogHelper.EntityToGetModel(x)).ToList();
    }

    public CatalogAddOrEditViewModel? GetEditViewModel(string tenantId, string id)
    {
        var catalog = GetCatalogEntity(tenantId, id);
        if (catalog == null)
        {
            return null;
        }

        // The entity's ExportTemplateId goes to the form as ProductVariantExportTemplateId, and
        // SaveAsync maps it back the same way.
        var model = new CatalogAddOrEditViewModel
        {
            CatalogId = catalog.CatalogId,
            Name = catalog.Name,
            Description = catalog.Description,
            FriendlyId = catalog.FriendlyId,
            CategoryExportTemplateId = catalog.CategoryExportTemplateId,
            ProductExportTemplateId = catalog.ProductExportTemplateId,
            ProductVariantExportTemplateId = catalog.ExportTemplateId,
            TenantId = catalog.TenantId,
            ModifiedUtcDate = catalog.ModifiedUtc,
            DataEntrySource = catalog.DataEntrySource,
            IsEditMode = true
        };
        // Only this edit model gets its dropdowns here; any other model needs a call to
        // FillTemplateSelectLists before the form can show them.
        FillTemplateSelectLists(model, tenantId);
        return model;
    }

    /// <summary>The tenant's live export templates of each export service, for the three dropdowns.</summary>
    public void FillTemplateSelectLists(CatalogAddOrEditViewModel model, string tenantId)
    {
        // Each dropdown lists the templates whose EntityId equals the Id of that export helper. So
        // one template belongs to only one of the three lists.
        model.CategoryExportTemplateSelectListItems = GetTemplates(tenantId, CategoryExportTemplateHelper.Id);
        model.ProductExportTemplateSelectListItems = GetTemplates(tenantId, ProductExportTemplateHelper.Id);
        model.ProductVariantExportTemplateSelectListItems = GetTemplates(tenantId, ProductVariantExportTemplateHelper.Id);
    }

    /// <summary>Updates the catalog in edit mode, otherwise adds it under a new id.</summary>
    public Task<ServerResponse> SaveAsync(CatalogAddOrEditViewModel model, string tenantId)
    {
        // When adding, a new id is generated for the Catalog id definition with "PIM". In edit
        // mode the posted CatalogId is used as it is. ModifiedUtcDate and CustomFieldValues are
        // passed on from the form unchanged.
        var data = new CatalogUpdateModel
        {
            CatalogId = model.IsEditMode ? model.CatalogId : _idHelper.GenerateUniqueMigrationSafeId<PIMIdDefinition.Catalog>(tenantId, "PIM"),
            Name = model.Name,
            Description = model.Description,
            FriendlyId = model.FriendlyId,
            CategoryExportTemplateId = model.CategoryExportTemplateId,
            ProductExportTemplateId = model.ProductExportTemplateId,
            ExportTemplateId = model.ProductVariantExportTemplateId,
            DataEntrySource = model.DataEntrySource,
            ModifiedUtcDate = model.ModifiedUtcDate,
            CustomFieldValues = model.CustomFieldValues
        };
        return model.IsEditMode ? _catalogService.UpdateAsync(data, tenantId) : _catalogService.AddAsync(data, tenantId);
    }

    /// <summary>The catalog with its live product variants, or null.</summary>
    public CatalogGetModel? GetCatalog(string tenantId, string id)
    {
        var catalog = GetCatalogEntity(tenantId, id);
        if (catalog == null)
        {
            return null;
        }

        var model = PIMEntityConverter.CatalogHelper.EntityToGetModel(catalog);
        // The catalog's link rows are followed to their variants. Deleted variants are dropped,
        // and the rest are ordered by name.
        model.ProductVariants = catalog.CatalogProductVariants.Select(x => x.ProductVariant).Where(x => x.DeletedUtc == null)
            .OrderBy(x => x.Name).Select(PIMEntityConverter.ProductVariantHelper.EntityToGetModel).ToList();
        return model;
    }

    public CatalogOverviewViewModel? GetOverviewViewModel(string tenantId, string id)
    {
        var catalog = GetCatalog(tenantId, id);
        // The overview reuses the variant list GetCatalog already built instead of reading it
        // again.
        return catalog == null ? null : new CatalogOverviewViewModel
        {
            Catalog = catalog,
            Customers = GetCustomers(tenantId, id),
            ProductVariants = catalog.ProductVariants
        };
    }

    /// <summary>The catalog's live customers.</summary>
    public List<CustomerGetModel> GetCustomers(string tenantId, string catalogId)
    {
        // Links to a deleted customer are left out. The catalog is not checked here, so the caller
        // is expected to have found a live catalog first.
        return _storage.CustomerCatalogs.Where(x => x.CatalogId == catalogId && x.TenantId == tenantId && x.Customer.DeletedUtc == null)
            .Select(x => x.Customer).OrderBy(x => x.Name).AsEnumerable()
            .Select(x => PIMEntityConverter.CustomerHelper.EntityToGetModel(x)).ToList();
    }

    /// <summary>The tenant's live customers not linked to the catalog, to choose from.</summary>
    public List<SelectListItem> GetCustomersToLink(string tenantId, string catalogId)
    {
        // All is true for an empty collection, so customers with no catalog links at all are
        // offered too.
        return _storage.Customers.Where(x => x.TenantId == tenantId && x.DeletedUtc == null && x.CustomersCatalogs.All(link => link.CatalogId != catalogId))
            .OrderBy(x => x.Name).Select(x => new SelectListItem(x.FriendlyId + " - " + x.Name, x.CustomerId)).ToList();
    }

    /// <summary>The tenant's live product variants not in the catalog, to choose from.</summary>
    public List<SelectListItem> GetProductVariantsToLink(string tenantId, string catalogId)
    {
        // As with customers, a variant with no catalog links passes the All check and is offered.
        return _storage.ProductVariants.Where(x => x.TenantId == tenantId && x.DeletedUtc == null && x.CatalogProductVariants.All(link => link.CatalogId != catalogId))
            .OrderBy(x => x.Name).Select(x => new SelectListItem(x.FriendlyId + " - " + x.Name, x.ProductVariantId)).ToList();
    }

    /// <summary>
    /// Links the tenant's live customers with the given ids to the catalog. An unknown id is
    /// reported; a customer already linked stays as it is.
    /// </summary>
    public ServerResponse AddCustomers(List<string> ids, string catalogId, string tenantId)
    {
        // EntityId is set before any check, so the caller can always go back to this catalog's
        // page, even with errors.
        var response = new ServerResponse { EntityId = catalogId };
        var catalog = GetCatalogEntity(tenantId, catalogId);
        if (catalog == null)
        {
            response.Errors.Add(NotFoundError);
            return response;
        }

        // A null id list counts as empty. Nothing is linked, but SaveChanges still runs.
        foreach (var id in ids ?? new List<string>())
        {
            // Each id needs its own lookup, and it must be a live customer of this tenant.
            // Otherwise it is reported and skipped.
            if (!_storage.Customers.Any(x => x.CustomerId == id && x.TenantId == tenantId && x.DeletedUtc == null))
            {
                response.Errors.Add($"Failed to add customer {id} to catalog. {NotFoundError}");
                continue;
            }
            // The check looks at the catalog's own collection, which already holds links added
            // earlier in this loop. So a duplicate id in the list is linked only once.
            if (catalog.CustomersCatalogs.All(x => x.CustomerId != id))
            {
                catalog.CustomersCatalogs.Add(new CustomerCatalog { TenantId = tenantId, CustomerId = id, CatalogId = catalogId });
            }
        }

        // This is one save for every link added. Ids reported as errors do not stop the valid ones
        // from being stored.
        _storage.SaveChanges();
        return response;
    }

    /// <summary>
    /// Links the tenant's live product variants with the given ids to the catalog. As when
    /// ICatalogService removes one, the variant, its product and that product's category get a new
    /// ModifiedUtc, so the exports that only send changed rows pick them up.
    /// </summary>
    public ServerResponse AddProductVariants(List<string> ids, string catalogId, string tenantId)
    {
        var response = new ServerResponse { EntityId = catalogId };
        var catalog = GetCatalogEntity(tenantId, catalogId);
        if (catalog == null)
        {
            response.Errors.Add(NotFoundError);
            return response;
        }

        // One timestamp is used for every row touched in this call, so they all carry the same
        // ModifiedUtc.
        var now = _dateTimeProvider.Now();
        foreach (var id in ids ?? new List<string>())
        {
            var productVariant = _storage.ProductVariants.FirstOrDefault(x => x.ProductVariantId == id && x.TenantId == tenantId && x.DeletedUtc == null);
            if (productVariant == null)
            {
                response.Errors.Add($"Failed to add product variant {id} to catalog. {NotFoundError}");
                continue;
            }
            // A variant that is already linked is skipped without an error, and its timestamps are
            // left as they were.
            if (catalog.CatalogProductVariants.Any(x => x.ProductVariantId == id))
            {
                continue;
            }

            catalog.CatalogProductVariants.Add(new CatalogProductVariant { TenantId = tenantId, CatalogId = catalogId, ProductVariantId = id });
            // The variant is stamped, then its product, then that product's category, each only if
            // it exists.
            productVariant.ModifiedUtc = now;
            if (productVariant.Product != null)
            {
                productVariant.Product.ModifiedUtc = now;
                if (productVariant.Product.Category != null)
                {
                    productVariant.Product.Category.ModifiedUtc = now;
                }
            }
        }

        // This saves the new links and the timestamps together.
        _storage.SaveChanges();
        return response;
    }

    private Catalog? GetCatalogEntity(string tenantId, string id) =>
        _storage.Catalogs.FirstOrDefault(x => x.CatalogId == id && x.TenantId == tenantId && x.DeletedUtc == null);

    /// <summary>
    /// On an export template, EntityId holds the export service id that FillTemplateSelectLists
    /// passes in.
    /// </summary>
    private List<SelectListItem> GetTemplates(string tenantId, string exportServiceId) =>
        _baseStorage.ExportTemplates.Where(x => x.TenantId == tenantId && x.DeletedUtc == null && x.EntityId == exportServiceId)
            .OrderBy(x => x.Name).Select(x => new SelectListItem(x.Name, x.ExportTemplateId)).ToList();
}
