/*
 * Exposes the portal's Google Analytics settings as a single analytics connector that reads and
 * writes the shared "GoogleAnalytics" AnalyticsConfiguration. GetConfig flattens the tracking id,
 * domain and track-for-admin settings into a dictionary where those three keys are always present.
 * It then adds each rule as a "rule-N" entry built by GetRulesAsConfig. SaveConfig goes the other
 * way: it updates or creates the named settings, sets Enable from whether a tracking id was given,
 * and replaces all rules from the "rule-" entries through ParseRuleSettings before saving.
 * HasConfig relies on GetConfig always supplying the TrackingId key.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Instrumentation;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Analytics.Config;
using DotNetNuke.Services.Localization;
using Welsatix.Components.Connections;

#endregion

namespace Welsatix.GoogleAnalyticsConnector.Components
{
    public class GoogleAnalyticsConnector : IConnector
    {
        private static readonly ILog Logger = LoggerSource.Instance.GetLogger(typeof(GoogleAnalyticsConnector));

        /// <summary>
        /// Backing value for DisplayName; null or empty makes the getter return the fixed default
        /// name.
        /// </summary>
        private string _displayName;

        #region Public Properties
        /// <summary>
        /// unique name of the connector service
        /// ex: ExactTarget-EToTarget
        /// </summary>
        public string Name => "GoogleAnalytics";

        /// <summary>
        /// friendly name to display to the user
        /// ex: Send to ExactTarget
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(_displayName))
                {
                    return _displayName;
                }

                return "Google Analytics";
            }
            set
            {
                _displayName = value;
            }
        }
        
        /// <summary>
        /// the url of the icon to display to the user
        /// </summary>
        public string IconUrl =>
            @"~/DesktopModules/DrameTra/Connectors/GoogleAnalytics/Images/GoogleAnalytics.png";

        /// <summary>
        /// the folder url of the user interface being used
        /// </summary>
        public string PluginFolder => @"~/DesktopModules/DrameTra/Connectors/GoogleAnalytics/";

        /// <summary>
        /// whether this connector is an Engage connector
        /// </summary>
        public bool IsEngageConnector => false;

        /// <summary>
        /// external connector id, if one has been set by the end-user
        /// </summary>
        public string Id { get; set; }
        
        /// <summary>
        /// category of the connector
        /// </summary>
        public ConnectorCategories Type => ConnectorCategories.Analytics;
        
        /// <summary>
        /// if this connector allows for multiple connections to be mapped
        /// </summary>
        public bool SupportsMultiple => false;
        #endregion

        #region Public Methods
        /// <summary>
        /// Whatever portalId is passed, the list always holds just this one object.
        /// </summary>
        public IEnumerable<IConnector> GetConnectors(int portalId)
        {
            return new List<IConnector> { this };
        }

        /// <summary>
        /// Deletion is not supported; every call throws NotSupportedException regardless of portal.
        /// </summary>
        public void DeleteConnector(int portalId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// True when a non-empty tracking id is stored; the indexer cannot fail because GetConfig
        /// always adds the TrackingId key, blank if absent.
        /// </summary>
        public bool HasConfig(int portalId)
        {
            var currentConfig = GetConfig(portalId);
            return !string.IsNullOrEmpty(currentConfig["TrackingId"]);
        }

        /// <summary>
        /// portalId is only used to resolve tab and role names for rules; the settings themselves
        /// come from the one shared GoogleAnalytics configuration.
        /// </summary>
        public IDictionary<string, string> GetConfig(int portalId)
        {
            var config = new Dictionary<string, string>();
            var gaConfig = AnalyticsConfiguration.GetConfig("GoogleAnalytics");
            if (gaConfig != null && gaConfig.Settings != null)
            {
                // Setting names are matched case-insensitively and the first match wins, so
                // "TRACKINGID" and "TrackingId" are treated alike.
                var sList = gaConfig.Settings.Cast<AnalyticsSetting>().ToList();
                var trackingIdConfig = sList.FirstOrDefault(s => s.SettingName.Equals("trackingid", StringComparison.InvariantCultureIgnoreCase));
                var domainConfig = sList.FirstOrDefault(s => s.SettingName.Equals("domainname", StringComparison.InvariantCultureIgnoreCase));
                var trackForAdminConfig = sList.FirstOrDefault(s => s.SettingName.Equals("trackforadmin", StringComparison.InvariantCultureIgnoreCase));
                if (trackingIdConfig != null)
                {
                    config.Add("TrackingId", trackingIdConfig.SettingValue);
                }
                if (domainConfig != null)
                {
                    config.Add("DomainName", domainConfig.SettingValue);
                }
                if (trackForAdminConfig != null)
                {
                    config.Add("TrackForAdmin", trackForAdminConfig.SettingValue);
                }
            }
            
            //make sure the configs exist ... even if blank
            if (!config.ContainsKey("TrackingId"))
            {
                config.Add("TrackingId", string.Empty);
            }
            if (!config.ContainsKey("DomainName"))
            {
                config.Add("DomainName", string.Empty);
            }
            if (!config.ContainsKey("TrackForAdmin"))
            {
                config.Add("TrackForAdmin", string.Empty);
            }
            // Rules are appended after the three fixed keys as rule-1, rule-2 and so on; gaConfig
            // may be null here, which GetRulesAsConfig treats as having no rules.
            GetRulesAsConfig(portalId, config, gaConfig);
            return config;
        }

        /// <summary>
        /// Keys missing from values count as empty strings. validated reports whether a tracking id
        /// was supplied, but the method still saves when it is empty, storing Enable as "false". It
        /// returns false only when an exception is thrown and logged, and customErrorMessage is
        /// always left empty.
        /// </summary>
        public bool SaveConfig(int portalId, IDictionary<string, string> values, ref bool validated, out string customErrorMessage)
        {
            customErrorMessage = string.Empty;
            try
            {
                var trackingId = values.ContainsKey("TrackingId") ? values["TrackingId"] : string.Empty;
                var domain = values.ContainsKey("DomainName") ? values["DomainName"] : string.Empty;
                var trackForAdmin = values.ContainsKey("TrackForAdmin") ? values["TrackForAdmin"] : string.Empty;
                validated = !string.IsNullOrEmpty(trackingId);

                var enable = !string.IsNullOrEmpty(trackingId) ? "true" : "false";

                // When no configuration exists yet, a new one is created so the first save
                // produces it.
                var analyticsConfiguration = AnalyticsConfiguration.GetConfig("GoogleAnalytics") ?? new AnalyticsConfiguration();
                // A new settings collection is seeded with all five settings, including a blank
                // UrlParameter that this connector never edits afterwards.
                if (analyticsConfiguration.Settings == null)
                {
                    analyticsConfiguration.Settings = new AnalyticsSettingCollection();
                    analyticsConfiguration.Settings.Add(new AnalyticsSetting { SettingName = "TrackingId", SettingValue = trackingId });
                    analyticsConfiguration.Settings.Add(new AnalyticsSetting { SettingName = "UrlParameter", SettingValue = string.Empty });
                    analyticsConfiguration.Settings.Add(new AnalyticsSetting { SettingName = "DomainName", SettingValue = domain });
                    analyticsConfiguration.Settings.Add(new AnalyticsSetting { SettingName = "Enable", SettingValue = enable });
                    analyticsConfiguration.Settings.Add(new AnalyticsSetting { SettingName = "TrackForAdmin", SettingValue = trackForAdmin });
                }
                else
                {
                    // The list holds the same setting objects as Settings, so assigning
                    // SettingValue through it changes what gets saved; names not found are
                    // appended to Settings instead.
                    var settingList = analyticsConfiguration.Settings.Cast<AnalyticsSetting>().ToList();
                    if (settingList.Any(s => s.SettingName.Equals("TrackingId", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        settingList.First(s => s.SettingName.Equals("TrackingId", StringComparison.InvariantCultureIgnoreCase)).SettingValue = trackingId;
                    }
                    else
                    {
                        analyticsConfiguration.Settings.Add(new AnalyticsSetting { SettingName = "TrackingId", SettingValue = trackingId });
                    }
                    if (settingList.Any(s => s.SettingName.Equals("DomainName", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        settingList.First(s => s.SettingName.Equals("DomainName", StringComparison.InvariantCultureIgnoreCase)).SettingValue = domain;
                    }
                    else
                    {
                        analyticsConfiguration.Settings.Add(new AnalyticsSetting { SettingName = "DomainName", SettingValue = domain });
                    }
                    if (settingList.Any(s => s.SettingName.Equals("TrackForAdmin", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        settingList.First(s => s.SettingName.Equals("TrackForAdmin", StringComparison.InvariantCultureIgnoreCase)).SettingValue = trackForAdmin;
                    }
                    else
                    {
                        analyticsConfiguration.Settings.Add(new AnalyticsSetting { SettingName = "TrackForAdmin", SettingValue = trackForAdmin });
                    }
                    if (settingList.Any(s => s.SettingName.Equals("Enable", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        settingList.First(s => s.SettingName.Equals("Enable", StringComparison.InvariantCultureIgnoreCase)).SettingValue = enable;
                    }
                    else
                    {
                        analyticsConfiguration.Settings.Add(new AnalyticsSetting { SettingName = "Enable", SettingValue = enable });
                    }
                }

                //process values for the GA rules
                ParseRuleSettings(analyticsConfiguration, values);

                // Settings and the rules rebuilt just above are persisted together under the same
                // GoogleAnalytics name that GetConfig reads.
                AnalyticsConfiguration.SaveConfig("GoogleAnalytics", analyticsConfiguration);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Encodes each rule as "label$$$value$$$tabId,tabName$$$roleId,roleName" under keys
        /// numbered from 1 in the rules' stored order. Example: a second rule with Label "dim1",
        /// Value "member", TabId 0 and the All Users role id yields key "rule-2" and value
        /// "dim1$$$member$$$0,[AnyPage text]$$$[that id],All Users".
        /// </summary>
        private void GetRulesAsConfig(int portalId, Dictionary<string, string> configs, AnalyticsConfiguration gaConfig)
        {
            var anyPageText = Localization.GetString("AnyPage", Constants.LocalResourceFile);
            var anyRoleText = Localization.GetString("AnyRole", Constants.LocalResourceFile);

            if (gaConfig != null && gaConfig.Rules != null && gaConfig.Rules.Count > 0)
            {
                for (var index = 0; index < gaConfig.Rules.Count; index++)
                {
                    var rule = gaConfig.Rules[index];
                    var tabName = anyPageText;
                    // Only positive tab ids are looked up; zero, negative ids, and ids with no
                    // matching tab keep the localized AnyPage text.
                    if (rule.TabId > 0)
                    {
                        var tabRecord = ServiceLocator<ITabController, TabController>.Instance.GetTab(rule.TabId, portalId);
                        if (tabRecord != null)
                        {
                            tabName = tabRecord.LocalizedTabName;
                        }
                    }
                    var pageValue = $"{rule.TabId},{tabName}";
                    var roleName = anyRoleText;
                    // The two special role ids get fixed English names. Other non-negative ids are
                    // looked up in the portal, and remaining negative or unknown roles keep the
                    // localized AnyRole text.
                    if (rule.RoleId == Globals.glbRoleAllUsers)
                    {
                        roleName = "All Users";
                    }
                    else if (rule.RoleId == Globals.glbRoleUnauthUser)
                    {
                        roleName = "Unauthenticated Users";
                    }
                    else if (rule.RoleId >= 0)
                    {
                        var roleRecord = ServiceLocator<IRoleController, RoleController>.Instance.GetRoleById(portalId, rule.RoleId);
                        if (roleRecord != null)
                        {
                            roleName = roleRecord.RoleName;
                        }
                    }

                    var roleValue = $"{rule.RoleId},{roleName}";
                    var ruleValue = $"{rule.Label}$$${rule.Value}$$${pageValue}$$${roleValue}";

                    // Add throws on a duplicate key, but "rule-N" keys cannot collide with the
                    // three fixed keys or with each other.
                    configs.Add("rule-" + (index + 1), ruleValue);
                }
            }
        }

        /// <summary>
        /// Replaces every stored rule with the ones decoded from values; existing rules are cleared
        /// first, so a save without any rule- entries leaves no rules.
        /// </summary>
        private void ParseRuleSettings(AnalyticsConfiguration config, IDictionary<string, string> values)
        {
            if (config.Rules == null)
            {
                config.Rules = new AnalyticsRuleCollection();
            }
            else
            {
                config.Rules.Clear();
            }
            foreach (var k in values.Keys)
            {
                // The "rule-" prefix is checked case-sensitively and the number after it is
                // ignored, so rule order follows the order in which values enumerates its keys.
                if (k.StartsWith("rule-"))
                {
                    try
                    {
                        var ruleTokens = Regex.Split(values[k], @"\$\$\$");
                        // Entries that do not split into exactly four parts are skipped silently.
                        if (ruleTokens.Length == 4)
                        {
                            //values are
                            //[label]$$$[value]$$$[tabId]$$$[roleId]
                            var label = ruleTokens[0];
                            var value = ruleTokens[1];
                            // Blank ids become Null.NullInteger; a token that is not a plain
                            // integer, such as "abc", makes int.Parse throw, and the catch below
                            // drops that rule.
                            var tabId = !string.IsNullOrEmpty(ruleTokens[2]) ? int.Parse(ruleTokens[2]) : Null.NullInteger;
                            var roleId = !string.IsNullOrEmpty(ruleTokens[3]) ? int.Parse(ruleTokens[3]) : Null.NullInteger;
                            
                            config.Rules.Add(new AnalyticsRule { Label = label, Value = value, TabId = tabId, RoleId = roleId });
                        }
                    }
                    catch (Exception)
                    {
                        //ignore invalid rules
                    }
                }
            }
        }
    }
}
