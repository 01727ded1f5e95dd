using PelveTix.PIM.Core.Data;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

/// <summary>
/// File storage for PIM entities' attachments. The host's file storage and attachment features
/// are not part of this program's stand-in, so nothing calls this service yet.
/// </summary>
public class PIMFileStorageWebAppService
{
    private readonly IPIMStorage _storage;

    public PIMFileStorageWebAppService(IPIMStorage storage)
    {
        _storage = storage;
    }
}
