using PelveTix.PIM.Core.Data;
using PelveTix.Shared.Core.Data;
using PelveTix.Shared.Core.Helpers.DateTimeProvider;
using PelveTix.Shared.Core.Models;
using PelveTix.Shared.Core.Services;

namespace PelveTix.PIM.Core.Services.Category;

/// <summary>
/// Keeps the same dependency set as CustomerService: PIM storage, custom field value service, clock
/// and base transaction creator, all supplied through the constructor.
/// </summary>
public class CategoryProductService
{
    private readonly IPIMStorage _storage;
    private readonly ICustomFieldValueService _customFieldValueService;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IInstanceContractBaseCreator _instanceContractBaseCreator;

    public CategoryProductService(IPIMStorage storage, ICustomFieldValueService customFieldValueService,
        IDateTimeProvider dateTimeProvider, IDbTransactionHandler customDbTransactionHandler, IInstanceContractBaseCreator instanceContractBaseCreator)
    {
        _storage = storage;
        _customFieldValueService = customFieldValueService;
        _dateTimeProvider = dateTimeProvider;
        _instanceContractBaseCreator = instanceContractBaseCreator;
    }
}
