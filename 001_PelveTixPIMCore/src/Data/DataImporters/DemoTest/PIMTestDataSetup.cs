using PelveTix.Shared.Core.Configuration;

namespace PelveTix.PIM.Core.Data.DataImporters.DemoTest
{
    // SKELETON
    public class PIMTestDataSetup : IDemoTestDataSetup
    {
        public void Setup(IServiceProvider serviceProvider)
        {
        }
    }
}
