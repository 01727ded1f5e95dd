/*
 * Backs the vendor screens. Every read goes to IPIMStorage, is filtered to one tenant and to rows
 * whose DeletedUtc is null, and is converted through PIMEntityConverter. SaveAsync chooses update
 * or add from IsEditMode and maps addresses with the CustomerWebAppService helpers. Product
 * variant links are read through VendorProductVariants. AddProductVariants adds them directly to
 * the tracked vendor entity and stores them with SaveChanges, while GetProductVariantsToLink
 * offers only variants that are not yet linked. GetVendorEntity is the single lookup that both
 * GetVendor and AddProductVariants rely on.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Data.Entities;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.ProductVariant;
using PelveTix.PIM.Core.Models.Vendor;
using PelveTix.PIM.Core.Services.Vendor;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Vendor;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Helpers.Validation.Rules;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

/// <summary>
/// What the vendor screens read, always from one tenant's live rows, their saves through
/// IVendorService, and the product variant links, which that service only removes.
/// </summary>
public class VendorWebAppService
{
    private readonly IPIMStorage _storage;
    private readonly IVendorService _vendorService;
    /// <summary>
    /// Used only by SaveAsync, to make ids for new vendors.
    /// </summary>
    private readonly SharedIdHelper _idHelper;
    /// <summary>
    /// Supplies the ModifiedUtc that AddProductVariants stamps on a vendor when it adds a link.
    /// </summary>
    private readonly IDateTimeProvider _dateTimeProvider;

    public VendorWebAppService(IPIMStorage storage, IVendorService vendorService, SharedIdHelper idHelper, IDateTimeProvider dateTimeProvider)
    {
        _storage = storage;
        _vendorService = vendorService;
        _idHelper = idHelper;
        _dateTimeProvider = dateTimeProvider;
    }

    /// <summary>
    /// The vendors whose name or id contains the query, ignoring case; all of them for an empty
    /// query.
    /// </summary>
    public List<VendorGetModel> GetList(string tenantId, string? searchQuery)
    {
        var vendors = _storage.Vendors.Where(x => x.TenantId == tenantId && x.DeletedUtc == null);
        if (!string.IsNullOrEmpty(searchQuery))
        {
            var search = searchQuery.ToLower();
            // Both sides are lowered in the query. A null FriendlyId is compared as an empty
            // string, so such vendors can still match on Name.
            vendors = vendors.Where(x => x.Name.ToLower().Contains(search) || (x.FriendlyId ?? "").ToLower().Contains(search));
        }
        // Sorting runs in the query. AsEnumerable moves the conversion into memory, because the
        // converter is an ordinary method.
        return vendors.OrderBy(x => x.Name).AsEnumerable().Select(PIMEntityConverter.VendorHelper.EntityToGetModel).ToList();
    }

    public VendorGetModel? GetVendor(string tenantId, string id)
    {
        var vendor = GetVendorEntity(tenantId, id);
        return vendor == null ? null : PIMEntityConverter.VendorHelper.EntityToGetModel(vendor);
    }

    public VendorAddOrEditViewModel? GetEditViewModel(string tenantId, string id)
    {
        // Works from the converted model, so the null-forgiving VendorId, Name and Address rely on
        // the converter filling them for a stored vendor. Returns null when the vendor is missing,
        // deleted or belongs to another tenant.
        var vendor = GetVendor(tenantId, id);
        return vendor == null ? null : new VendorAddOrEditViewModel
        {
            VendorId = vendor.VendorId!,
            Name = vendor.Name!,
            Description = vendor.Description,
            FriendlyId = vendor.FriendlyId,
            ExternalId = vendor.ExternalId,
            OrganizationNumber = vendor.OrganizationNumber,
            GLN = vendor.GLN,
            TenantId = tenantId,
            DataEntrySource = vendor.DataEntrySource,
            ModifiedUtcDate = vendor.ModifiedUtc,
            Address = CustomerWebAppService.ToAddressViewModel(vendor.Address!),
            IsEditMode = true
        };
    }

    /// <summary>Updates the vendor in edit mode, otherwise adds it under a new id.</summary>
    public Task<ServerResponse> SaveAsync(VendorAddOrEditViewModel model, string tenantId)
    {
        // Edit mode sends the posted VendorId and the ModifiedUtcDate the form was loaded with.
        // The model's TenantId is never read here, only the argument.
        if (model.IsEditMode)
        {
            return _vendorService.UpdateAsync(new VendorUpdateModel
            {
                VendorId = model.VendorId,
                Name = model.Name,
                Description = model.Description,
                FriendlyId = model.FriendlyId,
                ExternalId = model.ExternalId,
                OrganizationNumber = model.OrganizationNumber,
                GLN = model.GLN,
                DataEntrySource = model.DataEntrySource,
                ModifiedUtcDate = model.ModifiedUtcDate,
                Address = CustomerWebAppService.ToAddressModel(model.Address)
            }, tenantId);
        }

        // An add ignores any posted VendorId and always takes a freshly generated one.
        return _vendorService.AddAsync(new VendorAddModel
        {
            VendorId = _idHelper.GenerateUniqueMigrationSafeId<PIMIdDefinition.Vendor>(tenantId, "PIM"),
            Name = model.Name,
            Description = model.Description,
            FriendlyId = model.FriendlyId,
            ExternalId = model.ExternalId,
            OrganizationNumber = model.OrganizationNumber,
            GLN = model.GLN,
            DataEntrySource = model.DataEntrySource,
            Address = CustomerWebAppService.ToAddressModel(model.Address)
        }, tenantId);
    }

    /// <summary>The vendor's live product variants.</summary>
    public List<ProductVariantListModel> GetProductVariants(string tenantId, string vendorId)
    {
        // Filters on both the link's tenant and the variant's DeletedUtc. The variants are ordered
        // by Name in the query before conversion.
        var productVariants = _storage.VendorProductVariants.Where(x => x.VendorId == vendorId && x.TenantId == tenantId && x.ProductVariant.DeletedUtc == null)
            .Select(x => x.ProductVariant).OrderBy(x => x.Name).ToList();
        return PIMEntityConverter.ProductVariantHelper.EntitiesToListModel(productVariants);
    }

    /// <summary>The tenant's live product variants not linked to the vendor, to choose from.</summary>
    public List<SelectListItem> GetProductVariantsToLink(string tenantId, string vendorId)
    {
        // All is true for a variant with no links at all, so such variants are offered too. Each
        // item shows FriendlyId and Name joined by " - ", for example "PV1 - Red", with
        // ProductVariantId as its value.
        return _storage.ProductVariants.Where(x => x.TenantId == tenantId && x.DeletedUtc == null && x.VendorProductVariants.All(link => link.VendorId != vendorId))
            .OrderBy(x => x.Name).Select(x => new SelectListItem(x.FriendlyId + " - " + x.Name, x.ProductVariantId)).ToList();
    }

    /// <summary>
    /// Links the tenant's live product variants with the given ids to the vendor. An unknown id is
    /// reported; a variant already linked stays as it is. As when IVendorService removes one, the
    /// vendor gets a new ModifiedUtc.
    /// </summary>
    public ServerResponse AddProductVariants(List<string> ids, string vendorId, string tenantId)
    {
        // EntityId is the vendor id on every path, failures included.
        var response = new ServerResponse { EntityId = vendorId };
        var vendor = GetVendorEntity(tenantId, vendorId);
        if (vendor == null)
        {
            response.Errors.Add(BaseEntityEditRule.NotFoundError);
            return response;
        }

        // A null list acts as an empty one. Example: ids ["a", "x", "a"] with x unknown adds a
        // link for a, reports x, and skips the second a because the in-memory collection already
        // holds it.
        foreach (var id in ids ?? new List<string>())
        {
            if (!_storage.ProductVariants.Any(x => x.ProductVariantId == id && x.TenantId == tenantId && x.DeletedUtc == null))
            {
                response.Errors.Add($"Failed to add product variant {id} to vendor. {BaseEntityEditRule.NotFoundError}");
                continue;
            }
            // Checks against the vendor's collection, which includes links added earlier in this
            // same loop.
            if (vendor.VendorProductVariants.All(x => x.ProductVariantId != id))
            {
                vendor.VendorProductVariants.Add(new VendorProductVariant { TenantId = tenantId, VendorId = vendorId, ProductVariantId = id });
                // Set only when a link is actually added, so a call that adds nothing leaves
                // ModifiedUtc unchanged.
                vendor.ModifiedUtc = _dateTimeProvider.Now();
            }
        }

        // Runs once after the loop even when some ids failed, so the valid links are stored
        // alongside the reported errors.
        _storage.SaveChanges();
        return response;
    }

    private Vendor? GetVendorEntity(string tenantId, string id) =>
        _storage.Vendors.FirstOrDefault(x => x.VendorId == id && x.TenantId == tenantId && x.DeletedUtc == null);
}
