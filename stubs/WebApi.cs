// Stand-in for the DotNetNuke host: its Web API base controller, route mapping and page picker options.
using System.Web.Http;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Web.Api
{
    public interface IServiceRouteMapper
    {
        void RegisterRoutes(IMapRoute mapRouteManager);
    }

    public interface IMapRoute
    {
        void MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces);
    }

    /// <summary>
    /// the host's route manager: maps each module's routes under DesktopModules/{moduleFolderName}/API/
    /// </summary>
    public class RouteManager : IMapRoute
    {
        private readonly HttpConfiguration _configuration;

        public RouteManager(HttpConfiguration configuration)
        {
            _configuration = configuration;
        }

        public void MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces)
        {
            // Web API's controller selector finds controllers by name, so the namespaces are not used.
            _configuration.Routes.MapHttpRoute($"{moduleFolderName}-{routeName}", $"DesktopModules/{moduleFolderName}/API/{url}");
        }
    }

    /// <summary>
    /// PortalSettings is fixed at portal 0 here, whereas DNN's controller takes it from the portal
    /// the request is for.
    /// </summary>
    public abstract class DnnApiController : ApiController
    {
        /// <summary>
        /// the site's first portal
        /// </summary>
        public PortalSettings PortalSettings { get; } = new PortalSettings { PortalId = 0 };
    }
}

namespace DotNetNuke.Web.UI.WebControls
{
    public class SerializableKeyValuePair<TKey, TValue>
    {
        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }
        public TValue Value { get; set; }
    }

    public class DnnDropDownListState
    {
        public SerializableKeyValuePair<string, string> SelectedItem { get; set; }
    }

    public class DnnDropDownListServices
    {
        public string GetTreeMethod { get; set; }
        public string GetNodeDescendantsMethod { get; set; }
        public string SearchTreeMethod { get; set; }
        public string GetTreeWithNodeMethod { get; set; }
        public string ServiceRoot { get; set; }
        public string SortTreeMethod { get; set; }
    }

    public class DnnDropDownListItems
    {
        public SerializableKeyValuePair<string, string> FirstItem { get; set; }
    }

    public class DnnDropDownListOptions
    {
        public string SelectItemDefaultText { get; set; }
        public DnnDropDownListServices Services { get; } = new DnnDropDownListServices();
        public DnnDropDownListItems ItemList { get; } = new DnnDropDownListItems();
        public DnnDropDownListState InitialState { get; set; }
    }
}
