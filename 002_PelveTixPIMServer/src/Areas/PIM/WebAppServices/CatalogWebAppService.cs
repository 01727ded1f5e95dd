using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

// SKELETON: members are added by the screens that call them.
public class CatalogWebAppService
{
    private readonly IPIMStorage _storage;

    public CatalogWebAppService(IPIMStorage storage)
    {
        _storage = storage;
    }
}
