/*
 * Contract exposing a Name and TenantData, with Init taking a tenant id.
 */
using PelveTix.PIM.Core.Data.InMemory;

namespace PelveTix.PIM.Core.Data.TestableData;

public interface ITestableData
{
    void Init(string tenantId);
    string Name { get; }
    TenantData TenantData { get; }
}
