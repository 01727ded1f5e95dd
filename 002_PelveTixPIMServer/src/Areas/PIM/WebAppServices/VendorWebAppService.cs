using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

// SKELETON: members are added by the screens that call them.
public class VendorWebAppService
{
    private readonly IPIMStorage _storage;

    public VendorWebAppService(IPIMStorage storage)
    {
        _storage = storage;
    }
}
