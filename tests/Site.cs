/*
 * Builds one shared in-memory site the first time any test touches Site, as the host would start
 * it. It seeds roles and a page into the ServiceLocator instances, which are the same ones the
 * connector and services read. It then prepares the site's files and registers the routes, and
 * that order matters: the old SiteAnalytics.config must exist, and old backups must be gone,
 * before RegisterRoutes runs. Get then sends requests in-process, optionally as a user in the
 * given roles.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.Controllers;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Web.Api;
using Welsatix.GoogleAnalyticsConnector.Services;

namespace Welsatix.GoogleAnalyticsConnector.Tests
{
    /// <summary>
    /// the site every test runs in, started once as the host starts it
    /// </summary>
    internal static class Site
    {
        internal const string OldSiteAnalytics = "<AnalyticsEngineConfig />";
        /// <summary>
        /// The default of ApplicationMapPath is the test program's own folder, so every test reads
        /// and writes files there.
        /// </summary>
        internal static readonly string Root = Globals.ApplicationMapPath;
        internal static readonly string ModuleFolder = Path.Combine(Root, "DesktopModules", "DrameTra", "Connectors", "GoogleAnalytics");
        private static readonly HttpClient Client;

        static Site()
        {
            var roles = ServiceLocator<IRoleController, RoleController>.Instance;
            roles.AddRole(new RoleInfo { PortalID = 0, RoleID = 5, RoleName = "Editors" });
            roles.AddRole(new RoleInfo { PortalID = 0, RoleID = 0, RoleName = "Administrators" });
            // A role on portal 1 checks that GetRoles keeps to portal 0.
            roles.AddRole(new RoleInfo { PortalID = 1, RoleID = 9, RoleName = "Other Site" });
            ServiceLocator<ITabController, TabController>.Instance.AddTab(new TabInfo { TabID = 7, PortalID = 0, TabName = "Home" });

            if (Directory.Exists(Path.Combine(Root, "Config")))
            {
                // Removes backups from earlier runs, so the backup test finds only the one made
                // below.
                Directory.Delete(Path.Combine(Root, "Config"), true);
            }
            // This content differs from the module's copy, so registration has something to back
            // up and replace.
            File.WriteAllText(Path.Combine(Root, "SiteAnalytics.config"), OldSiteAnalytics);
            var configuration = new HttpConfiguration();
            new ServiceRouteMapper().RegisterRoutes(new RouteManager(configuration));
            // HttpServer as the client's handler sends requests through routing, authorization and
            // the controllers without a network.
            Client = new HttpClient(new HttpServer(configuration));
        }

        internal static (HttpStatusCode Status, string Json) Get(string method, params string[] roles)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/DesktopModules/DrameTra/GoogleAnalyticsConnector/API/Services/" + method);
            // With no roles, no principal is set, and the tests expect such requests to get 401.
            if (roles.Length > 0)
            {
                request.SetRequestContext(new HttpRequestContext { Principal = new GenericPrincipal(new GenericIdentity("editor"), roles) });
            }
            // Blocks until the response is in; both the status and the body are returned, even for
            // failures.
            var response = Client.SendAsync(request).Result;
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }
    }
}
