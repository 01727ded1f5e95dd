using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

// SKELETON: members are added by the screens that call them.
public class ProductVariantWebAppService
{
    private readonly IPIMStorage _storage;

    public ProductVariantWebAppService(IPIMStorage storage)
    {
        _storage = storage;
    }
}
