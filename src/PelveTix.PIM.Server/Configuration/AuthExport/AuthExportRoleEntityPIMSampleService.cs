/*
 * Supplies a PIM role-entity export service that exports nothing: it returns a new empty entity
 * list and an empty role id, though it takes the PIM storage through its constructor.
 */
using System.Collections.Generic;
using PelveTix.PIM.Core.Data;
using PelveTix.Shared.Server.Code.Exporting;

namespace PelveTix.PIM.Server.Configuration.AuthExport
{
  public class AuthExportRoleEntityPIMSampleService : IAuthExportRoleEntityService
  {
    private readonly IPIMStorage _storage;

    public AuthExportRoleEntityPIMSampleService(IPIMStorage storage)
    {
      _storage = storage;
    }

    public List<RoleEntityModel> GetRoleEntitiesToExport()
    {
      return new List<RoleEntityModel>();
    }

    public string RoleIdToConnectTheEntitiesTo => string.Empty;
  }
}
