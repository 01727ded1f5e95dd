using PelveTix.PIM.Core.Data.InMemory;

namespace PelveTix.PIM.Core.Data.TestableData;

// SKELETON
public class TestableVegetableGrowerData : ITestableData
{
    public string Name => "VegetableGrower";
    public TenantData TenantData { get; private set; } = new();

    public void Init(string tenantId)
    {
    }
}
