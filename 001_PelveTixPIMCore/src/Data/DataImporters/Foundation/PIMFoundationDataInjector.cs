using PelveTix.Shared.Core.Configuration;

namespace PelveTix.PIM.Core.Data.DataImporters.Foundation
{
    // SKELETON
    public class PIMFoundationDataInjector : IFoundationDataInjector
    {
        public void Inject(IServiceProvider serviceProvider)
        {
        }
    }
}
