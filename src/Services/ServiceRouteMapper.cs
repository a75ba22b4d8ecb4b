/*
 * Registers the connector's Web API routes for controllers in the Services namespace, and at
 * registration refreshes SiteAnalytics.config through UpgradeSiteAnalytics.
 */
#region Using Statements

using DotNetNuke.Web.Api;

#endregion

namespace Welsatix.GoogleAnalyticsConnector.Services
{
    public class ServiceRouteMapper : IServiceRouteMapper
    {
        public void RegisterRoutes(IMapRoute routeManager)
        {
            routeManager.MapHttpRoute("DrameTra/GoogleAnalyticsConnector", "default", "{controller}/{action}", new[] { "Welsatix.GoogleAnalyticsConnector.Services" });
            UpgradeSiteAnalytics.UpdateSiteAnalyticsConfig();
        }
    }
}
