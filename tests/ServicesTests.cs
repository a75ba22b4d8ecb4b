/*
 * Calls the three services through Site.Get, which sends in-process requests to the routes Site
 * registered once in its static constructor. The first test checks what that registration did to
 * the site's files; the others check the JSON and the status codes.
 */
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace Welsatix.GoogleAnalyticsConnector.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void RegisteringTheRoutesBacksUpAndReplacesADifferentSiteAnalyticsConfig()
        {
            // Site deletes the Config folder before registering, so exactly one backup is
            // expected, in a folder whose name starts with Backup_.
            var backup = Assert.Single(Directory.GetFiles(Path.Combine(Site.Root, "Config"), "SiteAnalytics.config", SearchOption.AllDirectories));
            Assert.StartsWith("Backup_", Path.GetFileName(Path.GetDirectoryName(backup)));
            Assert.Equal(Site.OldSiteAnalytics, File.ReadAllText(backup));
            // Site wrote a SiteAnalytics.config that differs from the module's copy, so
            // registration must replace it with the module's file.
            Assert.Equal(File.ReadAllText(Path.Combine(Site.ModuleFolder, "SiteAnalytics.config")), File.ReadAllText(Path.Combine(Site.Root, "SiteAnalytics.config")));
        }

        [Fact]
        public void GetRolesListsAllUsersThenThePortalsRolesByName()
        {
            // All Users (-1) comes first, then portal 0's roles sorted by name; Site added Editors
            // before Administrators, so the order comes from sorting, and portal 1's Other Site is
            // left out.
            Assert.Equal((HttpStatusCode.OK, "[{\"key\":-1,\"value\":\"All Users\"},{\"key\":0,\"value\":\"Administrators\"},{\"key\":5,\"value\":\"Editors\"}]"),
                Site.Get("GetRoles", "Content Managers"));
        }

        [Fact]
        public void OnlyContentManagersAndAdministratorsAreAdmitted()
        {
            // Sending no roles leaves the request without a signed-in user; Registered Users is
            // outside the admitted roles.
            Assert.Equal(HttpStatusCode.Unauthorized, Site.Get("GetRoles").Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Site.Get("GetRoles", "Registered Users").Status);
            Assert.Equal(HttpStatusCode.OK, Site.Get("GetRoles", "Administrators").Status);
        }

        [Fact]
        public void GetPagePickerOptionsOffersAnyPageWithAnEmptyKey()
        {
            var (status, json) = Site.Get("GetPagePickerOptions", "Content Managers");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("\"SelectItemDefaultText\":\"Any Page\"", json);
            Assert.Contains("\"FirstItem\":{\"Key\":\"\",\"Value\":\"Any Page\"}", json);
        }

        [Fact]
        public void GetPluginsListsTheScriptsWithoutTheConnector()
        {
            // CreateDirectory does not fail if the folder already exists, and the empty files are
            // enough for the service to list them.
            var scripts = Directory.CreateDirectory(Path.Combine(Site.ModuleFolder, "Scripts")).FullName;
            foreach (var name in new[] { "Connector.js", "Scroll.js", "Outbound.js", "readme.txt" })
            {
                File.WriteAllText(Path.Combine(scripts, name), string.Empty);
            }

            var (status, json) = Site.Get("GetPlugins", "Content Managers");

            Assert.Equal(HttpStatusCode.OK, status);
            // Connector.js and the non-script readme.txt are expected to be missing, and the other
            // names come back lower-case without .js; sorting first makes the check independent of
            // directory order.
            Assert.Equal(new[] { "outbound", "scroll" }, Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(json).OrderBy(n => n));
        }
    }
}
