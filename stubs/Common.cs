// Stand-in for the DotNetNuke host: its global values, null markers, service locator and portal settings.
using System;

namespace DotNetNuke.Common
{
    public static class Globals
    {
        public const int glbRoleAllUsers = -1;
        public const int glbRoleUnauthUser = -3;

        /// <summary>
        /// the site's root folder; the program's own folder unless the host part sets it
        /// </summary>
        public static string ApplicationMapPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
    }
}

namespace DotNetNuke.Common.Utilities
{
    public static class Null
    {
        public const int NullInteger = -1;
    }
}

namespace DotNetNuke.Framework
{
    /// <summary>
    /// one TSelf per contract, created on first use
    /// </summary>
    public static class ServiceLocator<TContract, TSelf> where TSelf : TContract, new()
    {
        private static readonly Lazy<TContract> _instance = new Lazy<TContract>(() => new TSelf());

        public static TContract Instance => _instance.Value;
    }
}

namespace DotNetNuke.Entities.Portals
{
    public class PortalSettings
    {
        public int PortalId { get; set; }
    }
}
