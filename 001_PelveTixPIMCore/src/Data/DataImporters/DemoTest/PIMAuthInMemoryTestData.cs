using PelveTix.Shared.Core.Models.Auth.InMemory;

namespace PelveTix.PIM.Core.Data.DataImporters.DemoTest
{
    // SKELETON
    public class PIMAuthInMemoryTestData : IAuthInMemoryTestData
    {
        public List<AuthInMemoryUser> GetUsers() => new();
    }
}
