/*
 * Serves two GET endpoints under api/custom/PIMSampleAuthApi, each behind an authorization
 * attribute. One returns the caller's tid claim value, and the other returns a fixed message
 * behind a basic-auth requirement attribute.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using PelveTix.Auth.Contract.Attributes;
using System.Security.Claims;
using System;
using PelveTix.Base.Server.Authorization.FiltersAndAttributes;
using Microsoft.AspNetCore.Http;
using System.Runtime.CompilerServices;

namespace PelveTix.PIM.Server.Areas.PIM.Controllers
{
    [Route("api/custom/[controller]")]
    [ApiExplorerSettings(GroupName = "pim")]
    [ApiController]
    public class PIMSampleAuthApiController : ControllerBase
    {
   
        [ClaimRequirement("tid", 1)]
        [HttpGet]
        [Route("OnlyOneClaimTypeTenantId")]
        public string OnlyOneClaimTypeTenantId()
        {
            var claims = HttpContext.User.Claims.ToList();
            // First throws InvalidOperationException if the user has no tid claim. If there are
            // several, only the first one's value is echoed.
            var tenantIdClaim = claims.First(x => x.Type == "tid");

            return "TentantIdValue: " + tenantIdClaim.Value;
        }

        [SimpleBasicAuthRequirement("user","pass")]
        [HttpGet]
        [Route("SimplestBasicAuth")]
        public string SimplestBasicAuth()
        {
 
            // The handler reads no credentials itself.
            return "Woho! Your'e in with basic auth!";
        }


    }
}
