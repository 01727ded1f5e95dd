/*
 * Adds the PIM module's Swagger document and UI endpoint, and contributes no extra application or
 * service configuration steps.
 */
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Swashbuckle.AspNetCore.SwaggerUI;
using Microsoft.AspNetCore.Builder;
using Swashbuckle.AspNetCore.SwaggerGen;
using PelveTix.Shared.Server.Code.Api;
using PelveTix.Shared.Server.StartupConfigures;

namespace PelveTix.PIM.Server.StartupConfigures
{
    public class StartupPIMConfigureInstruction : IStartupConfigure
    {
        private const string ModuleName = "PIM";
        
        public void ApplySwaggerGenOptions(SwaggerGenOptions options)
        {
            // The document name is the lowercased module name, pim, which must match the GroupName
            // on PIM controllers and the path in ApplySwaggerUiOptions for their operations to
            // appear.
            options.SwaggerDoc(ModuleName.ToLower(), SwaggerHelper.GetOpenApiModuleInfo(ModuleName));
        }

        public void ApplySwaggerUiOptions(SwaggerUIOptions options)
        {
            options.SwaggerEndpoint($"/swagger/{ModuleName.ToLower()}/swagger.json", "PelveTix5 PIM API");
        }

        public IEnumerable<IStartupConfigureApplication> GetConfigureApplications()
        {
            // Returns empty lists rather than null, so the results can be enumerated without a
            // null check.
            List<IStartupConfigureApplication> result = new List<IStartupConfigureApplication>()
            {
            };
            return result;
        }

        public IEnumerable<IStartupConfigureService> GetConfigureServices()
        {
            List<IStartupConfigureService> result = new List<IStartupConfigureService>()
            {
            };
            return result;
        }
    }
}
