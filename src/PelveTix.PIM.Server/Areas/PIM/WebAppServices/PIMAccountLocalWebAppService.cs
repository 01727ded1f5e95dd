using PelveTix.Auth.Contract.Models;
using PelveTix.Shared.Server.Configuration;
using PelveTix.Shared.Server.Services;

namespace PelveTix.PIM.Server.Areas.PIM.WebAppServices;

/// <summary>
/// Signs in the in-memory users of the modules' auth test data (auth mode AuthInMemoryPIM).
/// </summary>
public class PIMAccountLocalWebAppService : IAccountWebAppService
{
    private readonly ConfigurationItemsContainer _container;

    public PIMAccountLocalWebAppService(ConfigurationItemsContainer container)
    {
        _container = container;
    }

    public AuthSharedUserBaseModel ValidateUser(string userName, string password)
    {
        return _container.AuthInMemoryTestDataList
            .SelectMany(x => x.GetUsers())
            .FirstOrDefault(x => string.Equals(x.UserName, userName, StringComparison.OrdinalIgnoreCase) && x.Password == password);
    }
}
