// Plays the host's part: starts the connector in a site that is this program's own folder.
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.Controllers;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Web.Api;
using Welsatix.GoogleAnalyticsConnector.Services;

namespace Welsatix.GoogleAnalyticsConnector.Example
{
    /// <summary>
    /// Seeds the in-memory site, saves any settings given as arguments, prints the saved
    /// configuration, then calls each of the three services once as a Content Managers member.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var configuration = new HttpConfiguration();
            // Routes go into the configuration before the HttpServer is built from it further
            // down, so the services below can be reached.
            new ServiceRouteMapper().RegisterRoutes(new RouteManager(configuration));
            // The controllers come from ServiceLocator, which keeps one instance per contract, so
            // the connector and the services see these roles and the Home page (tab 1) too.
            var roles = ServiceLocator<IRoleController, RoleController>.Instance;
            roles.AddRole(new RoleInfo { PortalID = 0, RoleID = 0, RoleName = "Administrators" });
            roles.AddRole(new RoleInfo { PortalID = 0, RoleID = 1, RoleName = "Registered Users" });
            roles.AddRole(new RoleInfo { PortalID = 0, RoleID = 2, RoleName = "Content Managers" });
            ServiceLocator<ITabController, TabController>.Instance.AddTab(new TabInfo { TabID = 1, PortalID = 0, TabName = "Home" });

            var connector = new Components.GoogleAnalyticsConnector();
            if (args.Length > 0)
            {
                // Each argument is split at its first '=' only, so TrackingId=G-1=x gives the
                // value "G-1=x" and an argument with no '=' gets an empty value; a key given twice
                // makes ToDictionary throw.
                var values = args.Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : string.Empty);
                var validated = false;
                var saved = connector.SaveConfig(0, values, ref validated, out var message);
                Console.WriteLine($"SaveConfig: {saved}, validated: {validated} {message}");
            }
            Console.WriteLine($"DisplayName: {connector.DisplayName}");
            Console.WriteLine($"HasConfig: {connector.HasConfig(0)}");
            // The configuration file lives in the program's folder, so settings saved by an
            // earlier run show here even when no arguments are given.
            foreach (var setting in connector.GetConfig(0))
            {
                Console.WriteLine($"  {setting.Key} = {setting.Value}");
            }

            var client = new HttpClient(new HttpServer(configuration));
            foreach (var method in new[] { "GetPagePickerOptions", "GetRoles", "GetPlugins" })
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/DesktopModules/DrameTra/GoogleAnalyticsConnector/API/Services/" + method);
                // The caller is put in the Content Managers role, which the services' access
                // attribute admits.
                request.SetRequestContext(new HttpRequestContext { Principal = new GenericPrincipal(new GenericIdentity("editor"), new[] { "Content Managers" }) });
                var response = client.SendAsync(request).Result;
                Console.WriteLine($"{method}: {(int)response.StatusCode} {response.StatusCode}");
                Console.WriteLine(response.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
