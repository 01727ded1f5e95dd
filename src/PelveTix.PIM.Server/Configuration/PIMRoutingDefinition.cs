/*
 * Describes how the PIM module is routed: a start page URL, two MVC route templates, three error
 * page URLs and a middleware that maps /Test/ request paths onto /PIM/. The properties build their
 * values afresh on each read. Register adds the path rewrite to the app pipeline at the point it
 * is called, so it only affects the middleware and routing that come after it.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using PelveTix.Auth.Contract.Definitions;
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Server.Dependencies;

namespace PelveTix.PIM.Server.Configuration
{

    public class PIMRoutingDefinition : IRoutingDefinition, IConfigSortable
    {
        #region Public Properties

        public string StartPageUrl
        {
            // The ~ prefix marks an application-relative path, resolved against the app's base
            // path.
            get { return "~/PIM/Overview/Index"; }
        }

        public List<MapMvcRouteItem> MapMvcRoutes
        {
            get
            {
                // A new list is returned on each read. The areas route comes first, so a path
                // whose first segment names an existing area is matched to that area before the
                // default route is tried; for example /PIM/Overview/Index goes to area PIM,
                // controller Overview, action Index.
                return new List<MapMvcRouteItem>()
                {
                    new MapMvcRouteItem
                    {
                        Name = "areas",
                        Template = "{area:exists}/{controller=Home}/{action=Index}/{id?}"
                    },
                    new MapMvcRouteItem
                    {
                        Name = "default",
                        Template = "{controller=Home}/{action=Index}/{id?}"
                    }
                };
            }
        }

        public string ErrorPage404Url
        {
            get { return ""; }
        }

        public string ErrorPage500Url
        {
            get { return ""; }
        }

        public string ErrorPageExceptionUrl
        {
            get { return ""; }
        }

        #endregion

        #region Public Methods and Operators

        public string GetModuleName()
        {
            return nameof(PIM);
        }

        public string GetName()
        {
            return MethodBase.GetCurrentMethod().DeclaringType.Name;
        }

        public double GetSortOrder()
        {
            return 50;
        }

        public void Register(IApplicationBuilder app, EnvironmentMode environmentMode)
        {
            // Request.Path is changed before next() runs, so everything later in the pipeline,
            // routing included, sees the /PIM/ path instead of the original one.
            app.Use(async (context, next) =>
            {
                var path = context.Request.Path.Value;
                // Requests under /Test/ are served by the PIM routes. Only the first segment is
                // rewritten, so /Test/TestItems/Index becomes /PIM/TestItems/Index. The check is
                // case-sensitive, so /test/ is not rewritten.
                if (path.StartsWith("/Test/"))
                {
                    context.Request.Path = "/PIM/" + path.Substring("/Test/".Length);
                }
                await next();
            });
        }

        #endregion

    }

}
