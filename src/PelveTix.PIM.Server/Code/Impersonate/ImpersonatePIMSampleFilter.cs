/*
 * Supplies the PIM module's impersonation filter. It reports the module name "PIM", its own class
 * name and a sort order of 50. It passes the active users through with no filtering and hands
 * display formatting to the base filter. It does nothing after a successful login.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using PelveTix.Auth.Contract.Definitions;
using PelveTix.Auth.Contract.Models;
using PelveTix.Base.Server.Code.Impersonate;
using PelveTix.Shared.Server.Services;

namespace PelveTix.PIM.Server.Code.Impersonate
{
  /// <summary>
  /// Custom filters that filter which workers to show in impersonate drop-down list
  /// </summary>
  public class ImpersonatePIMSampleFilter : ImpersonateBaseFilter, IImpersonateFilter, IConfigSortable
  {

    public string GetModuleName()
    {
      return "PIM";
    }

    public string GetName()
    {
      // Reflection reads the name from the declaring type, so the returned name tracks the class
      // name itself.
      return MethodBase.GetCurrentMethod().DeclaringType.Name;
    }

    public double GetSortOrder()
    {
      return 50;
    }

    public List<AuthSharedUserBaseModel> Filter(ImpersonateFilterParams impersonateFilterParams)
    {
      // No user is removed; the same list reference given in the parameters is returned.
      return impersonateFilterParams.ActiveUsers;
    }

    public string GetImpersonateDisplayOutputString(AuthSharedUserBaseModel user, IEnumerable<AuthCustomFieldModel> availableUserCustomFields)
    {
      return base.GetImpersonateDisplayOutputString(user, availableUserCustomFields);
    }

    public void AfterSuccessLogin(string userId, HttpContext httpContext)
    {

    }
  }
}
