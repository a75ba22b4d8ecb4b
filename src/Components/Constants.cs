/*
 * Holds the resource file path used to look up localized connector strings.
 */
namespace Welsatix.GoogleAnalyticsConnector.Components
{
    internal class Constants
    {
        internal const string LocalResourceFile = "~/DesktopModules/DrameTra/Connectors/GoogleAnalytics/App_LocalResources/SharedResources.resx";
    }
}
