using PelveTix.Shared.Core.Configuration;

namespace PelveTix.PIM.Core.Data.DataImporters.DemoTest
{
    // SKELETON
    public class PIMGenericCleanupDataSetup : IDemoTestDataSetup
    {
        public void Setup(IServiceProvider serviceProvider)
        {
        }
    }
}
