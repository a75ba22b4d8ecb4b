// Stand-in for the DotNetNuke host: the site's roles and pages, kept in memory.
using System.Collections.Generic;
using System.Linq;

namespace DotNetNuke.Security.Roles
{
    public class RoleInfo
    {
        public int PortalID { get; set; }
        public int RoleID { get; set; }
        public string RoleName { get; set; }
    }

    public interface IRoleController
    {
        IList<RoleInfo> GetRoles(int portalId);
        RoleInfo GetRoleById(int portalId, int roleId);
        void AddRole(RoleInfo role);
    }

    public class RoleController : IRoleController
    {
        private readonly List<RoleInfo> _roles = new List<RoleInfo>();

        public IList<RoleInfo> GetRoles(int portalId) => _roles.Where(r => r.PortalID == portalId).ToList();

        public RoleInfo GetRoleById(int portalId, int roleId) => GetRoles(portalId).FirstOrDefault(r => r.RoleID == roleId);

        /// <summary>
        /// Only appends to the in-memory list, keeping the caller's RoleID and accepting repeats;
        /// DNN's AddRole stores the role and returns its ID.
        /// </summary>
        public void AddRole(RoleInfo role) => _roles.Add(role);
    }
}

namespace DotNetNuke.Entities.Tabs
{
    public class TabInfo
    {
        public int TabID { get; set; }
        public int PortalID { get; set; }
        public string TabName { get; set; }

        // The stand-in has no localized names, so every page shows its own.
        public string LocalizedTabName => TabName;
    }

    public interface ITabController
    {
        TabInfo GetTab(int tabId, int portalId);
        void AddTab(TabInfo tab);
    }

    public class TabController : ITabController
    {
        private readonly List<TabInfo> _tabs = new List<TabInfo>();

        public TabInfo GetTab(int tabId, int portalId) => _tabs.FirstOrDefault(t => t.TabID == tabId && t.PortalID == portalId);

        public void AddTab(TabInfo tab) => _tabs.Add(tab);
    }
}
