// Stand-in for the maker's libraries: the connections framework and the content manager access attribute.
using System.Collections.Generic;
using System.Web.Http;

namespace Welsatix.Components.Connections
{
    public enum ConnectorCategories
    {
        Analytics
    }

    public interface IConnector
    {
        string Name { get; }
        string DisplayName { get; set; }
        string IconUrl { get; }
        string PluginFolder { get; }
        bool IsEngageConnector { get; }
        string Id { get; set; }
        ConnectorCategories Type { get; }
        bool SupportsMultiple { get; }
        IEnumerable<IConnector> GetConnectors(int portalId);
        void DeleteConnector(int portalId);
        bool HasConfig(int portalId);
        IDictionary<string, string> GetConfig(int portalId);
        bool SaveConfig(int portalId, IDictionary<string, string> values, ref bool validated, out string customErrorMessage);
    }
}

namespace Welsatix.Services.Attributes
{
    /// <summary>
    /// admits signed-in users in the Administrators or Content Managers role; others get 401
    /// </summary>
    public class DnnContentManagerAttribute : AuthorizeAttribute
    {
        public DnnContentManagerAttribute()
        {
            Roles = "Administrators,Content Managers";
        }
    }
}
