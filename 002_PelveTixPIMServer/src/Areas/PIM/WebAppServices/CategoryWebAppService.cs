using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

// SKELETON: members are added by the screens that call them.
public class CategoryWebAppService
{
    private readonly IPIMStorage _storage;

    public CategoryWebAppService(IPIMStorage storage)
    {
        _storage = storage;
    }
}
