/*
 * Serves the customer screens and the address mapping that the vendor forms share. Reads return
 * only one tenant's rows whose DeletedUtc is null. GetCustomer also removes catalogs reached
 * through a link to a deleted catalog. The edit model is built from GetCustomer's result, not from
 * the entity. Saves call ICustomerService with an update model in edit mode, or otherwise with an
 * add model under a newly generated id. Address fields are copied one to one by the two static
 * mappers.
 */
using PelveTix.PIM.Core.Data;
using PelveTix.PIM.Core.Definitions;
using PelveTix.PIM.Core.Models.Address;
using PelveTix.PIM.Core.Models.Customer;
using PelveTix.PIM.Core.Services.Customer;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Catalog;
using PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Customer;
using PelveTix.PIM.Server.Code.Helpers;
using PelveTix.Shared.Core.Helpers;
using PelveTix.Shared.Core.Models;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

/// <summary>
/// What the customer screens read, always from one tenant's live rows, and their saves through
/// ICustomerService.
/// </summary>
public class CustomerWebAppService
{
    private readonly IPIMStorage _storage;
    private readonly ICustomerService _customerService;
    private readonly SharedIdHelper _idHelper;

    public CustomerWebAppService(IPIMStorage storage, ICustomerService customerService, SharedIdHelper idHelper)
    {
        _storage = storage;
        _customerService = customerService;
        _idHelper = idHelper;
    }

    /// <summary>
    /// The customers whose name or id contains the query, ignoring case; all of them for an empty
    /// query.
    /// </summary>
    public List<CustomerGetModel> GetList(string tenantId, string? searchQuery)
    {
        // The list starts from the tenant's customers that have not been soft-deleted.
        var customers = _storage.Customers.Where(x => x.TenantId == tenantId && x.DeletedUtc == null);
        if (!string.IsNullOrEmpty(searchQuery))
        {
            var search = searchQuery.ToLower();
            // This is a case-insensitive match on the name or FriendlyId, with a null FriendlyId
            // counting as "". For example, "acme" matches "ACME Retail".
            customers = customers.Where(x => x.Name.ToLower().Contains(search) || (x.FriendlyId ?? "").ToLower().Contains(search));
        }
        return customers.OrderBy(x => x.Name).AsEnumerable().Select(x => PIMEntityConverter.CustomerHelper.EntityToGetModel(x)).ToList();
    }

    /// <summary>The customer, with its live catalogs when asked, or null.</summary>
    public CustomerGetModel? GetCustomer(string tenantId, string id, bool includeCatalogs = false)
    {
        // A customer that is missing, belongs to another tenant, or is soft-deleted gives null.
        var customer = _storage.Customers.FirstOrDefault(x => x.CustomerId == id && x.TenantId == tenantId && x.DeletedUtc == null);
        if (customer == null)
        {
            return null;
        }

        var model = PIMEntityConverter.CustomerHelper.EntityToGetModel(customer, includeCatalogs);
        // A catalog is removed when one of the customer's links points to it and that linked
        // catalog has a DeletedUtc.
        model.Catalogs.RemoveAll(catalog => customer.CustomersCatalogs.Any(x => x.CatalogId == catalog.CatalogId && x.Catalog.DeletedUtc != null));
        return model;
    }

    public CustomerAddOrEditViewModel? GetEditViewModel(string tenantId, string id)
    {
        // The customer is read without catalogs. The initializer relies on the converter having
        // set CustomerId, Name and Address.
        var customer = GetCustomer(tenantId, id);
        return customer == null ? null : new CustomerAddOrEditViewModel
        {
            CustomerId = customer.CustomerId!,
            Name = customer.Name!,
            Description = customer.Description,
            FriendlyId = customer.FriendlyId,
            ExternalId = customer.ExternalId,
            OrganizationNumber = customer.OrganizationNumber,
            GLN = customer.GLN,
            TenantId = tenantId,
            DataEntrySource = customer.DataEntrySource,
            ModifiedUtcDate = customer.ModifiedUtc,
            Address = ToAddressViewModel(customer.Address!),
            IsEditMode = true
        };
    }

    /// <summary>Updates the customer in edit mode, otherwise adds it under a new id.</summary>
    public Task<ServerResponse> SaveAsync(CustomerAddOrEditViewModel model, string tenantId)
    {
        // An update sends the ModifiedUtcDate that was loaded with the form. An add sends no
        // timestamp and gets a new id for the Customer id definition with "PIM".
        if (model.IsEditMode)
        {
            return _customerService.UpdateAsync(new CustomerUpdateModel
            {
                CustomerId = model.CustomerId,
                Name = model.Name,
                Description = model.Description,
                FriendlyId = model.FriendlyId,
                ExternalId = model.ExternalId,
                OrganizationNumber = model.OrganizationNumber,
                GLN = model.GLN,
                DataEntrySource = model.DataEntrySource,
                ModifiedUtcDate = model.ModifiedUtcDate,
                Address = ToAddressModel(model.Address)
            }, tenantId);
        }

        return _customerService.AddAsync(new CustomerAddModel
        {
            CustomerId = _idHelper.GenerateUniqueMigrationSafeId<PIMIdDefinition.Customer>(tenantId, "PIM"),
            Name = model.Name,
            Description = model.Description,
            FriendlyId = model.FriendlyId,
            ExternalId = model.ExternalId,
            OrganizationNumber = model.OrganizationNumber,
            GLN = model.GLN,
            DataEntrySource = model.DataEntrySource,
            Address = ToAddressModel(model.Address)
        }, tenantId);
    }

    /// <summary>The address fields of the customer and vendor forms, for the services.</summary>
    internal static AddressUpdateModel ToAddressModel(AddressAddOrEditViewModel address) => new()
    {
        Street = address.Street,
        PostalCode = address.PostalCode,
        City = address.City,
        CountryCode = address.CountryCode,
        EmailAddress = address.EmailAddress,
        PhoneNumber = address.PhoneNumber
    };

    /// <summary>
    /// This is the reverse copy, filling the form from a read model with the same six fields.
    /// </summary>
    internal static AddressAddOrEditViewModel ToAddressViewModel(AddressGetModel address) => new()
    {
        Street = address.Street,
        PostalCode = address.PostalCode,
        City = address.City,
        CountryCode = address.CountryCode,
        EmailAddress = address.EmailAddress,
        PhoneNumber = address.PhoneNumber
    };
}
