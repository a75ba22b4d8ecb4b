/*
 * Checks the connector's identity and its saving and reading back of settings for portal 0. xUnit
 * builds a new class instance, and so a new connector, for every test, and the constructor removes
 * the saved GoogleAnalytics.config first, so each test starts with nothing saved. Reading
 * Site.Root runs Site's static constructor, which seeds the Home page (tab 7) and the Editors role
 * (5) that the expected page and role names rely on. Enable reads the file directly through
 * AnalyticsConfiguration, not through the connector, so it shows what was actually written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DotNetNuke.Services.Analytics.Config;
using Welsatix.Components.Connections;
using Xunit;

namespace Welsatix.GoogleAnalyticsConnector.Tests
{
    public class ConnectorTests
    {
        private readonly IConnector _connector = new Components.GoogleAnalyticsConnector();

        public ConnectorTests()
        {
            // File.Delete does nothing when the file is absent, so the first test also starts
            // cleanly.
            File.Delete(Path.Combine(Site.Root, "GoogleAnalytics.config"));
        }

        private bool Save(Dictionary<string, string> values, out bool validated)
        {
            validated = false;
            return _connector.SaveConfig(0, values, ref validated, out _);
        }

        /// <summary>
        /// GetConfig gives null when nothing has been saved, so call this only after a save.
        /// </summary>
        private static string Enable() => AnalyticsConfiguration.GetConfig("GoogleAnalytics").Settings.Single(s => s.SettingName == "Enable").SettingValue;

        [Fact]
        public void TheConnectorListsItselfWithItsDisplayName()
        {
            var connector = Assert.Single(_connector.GetConnectors(0));
            // GetConnectors must hand back this very instance, not a copy.
            Assert.Same(_connector, connector);
            Assert.Equal(new object[] { "GoogleAnalytics", "Google Analytics", ConnectorCategories.Analytics, false, "~/DesktopModules/DrameTra/Connectors/GoogleAnalytics/Images/GoogleAnalytics.png", "~/DesktopModules/DrameTra/Connectors/GoogleAnalytics/" },
                new object[] { connector.Name, connector.DisplayName, connector.Type, connector.SupportsMultiple, connector.IconUrl, connector.PluginFolder });
            connector.DisplayName = "Site Statistics";
            Assert.Equal("Site Statistics", connector.DisplayName);
        }

        [Fact]
        public void TheConnectorCannotBeDeleted()
        {
            Assert.Throws<NotSupportedException>(() => _connector.DeleteConnector(0));
        }

        [Fact]
        public void SavedSettingsAndRulesReadBackWithPageAndRoleNames()
        {
            // Rule values are Label$$$Value$$$TabId$$$RoleId. Rules 2 (only three parts) and 4 (a
            // tab that is not a number) are expected to be dropped; an empty tab reads as -1, and
            // the three kept rules are renumbered 1 to 3.
            var values = new Dictionary<string, string>
            {
                { "TrackingId", "G-123" }, { "DomainName", "example.org" }, { "TrackForAdmin", "true" },
                { "rule-1", "Author$$$x$$$7$$$-1" },
                { "rule-2", "Short$$$x$$$7" },
                { "rule-3", "Section$$$y$$$42$$$-3" },
                { "rule-4", "Bad$$$z$$$home$$$5" },
                { "rule-5", "Editor$$$z$$$$$$5" }
            };

            Assert.True(Save(values, out var validated));

            Assert.True(validated);
            Assert.True(_connector.HasConfig(0));
            Assert.Equal("true", Enable());
            // Each rule gains names: tab 7 is Home, tab 42 is not a known page so it shows Any
            // Page, role -1 is All Users, -3 Unauthenticated Users and 5 Editors.
            Assert.Equal(new Dictionary<string, string>
            {
                { "TrackingId", "G-123" }, { "DomainName", "example.org" }, { "TrackForAdmin", "true" },
                { "rule-1", "Author$$$x$$$7,Home$$$-1,All Users" },
                { "rule-2", "Section$$$y$$$42,Any Page$$$-3,Unauthenticated Users" },
                { "rule-3", "Editor$$$z$$$-1,Any Page$$$5,Editors" }
            }, _connector.GetConfig(0));
        }

        [Fact]
        public void AnEmptyTrackingIdSavesButDisablesTracking()
        {
            Save(new Dictionary<string, string> { { "TrackingId", "G-123" }, { "rule-1", "Author$$$x$$$$$$" } }, out _);

            // The save still succeeds, but validation fails and the rule saved just before is
            // gone, so a save replaces earlier rules instead of merging with them.
            Assert.True(Save(new Dictionary<string, string> { { "TrackingId", string.Empty } }, out var validated));

            Assert.False(validated);
            Assert.False(_connector.HasConfig(0));
            Assert.Equal("false", Enable());
            Assert.DoesNotContain("rule-1", _connector.GetConfig(0).Keys);
        }
    }
}
