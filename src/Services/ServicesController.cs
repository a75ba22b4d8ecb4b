/*
 * Serves data for the connector's settings UI through three GET endpoints: page-picker options,
 * the portal's roles, and the names of available rule scripts. The picker's blank first page entry
 * and the "All Users" role give the UI a choice that is not tied to one page or one portal role.
 */
#region Using Statements

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using DotNetNuke.Common;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.Api;
using DotNetNuke.Web.UI.WebControls;
using Welsatix.GoogleAnalyticsConnector.Components;
using Welsatix.Services.Attributes;

#endregion

namespace Welsatix.GoogleAnalyticsConnector.Services
{
    [DnnContentManager]
    public class ServicesController : DnnApiController
    {
        #region Web Methods

        [HttpGet]
        public HttpResponseMessage GetPagePickerOptions()
        {
            var options = new DnnDropDownListOptions
                {
                    SelectItemDefaultText = Localization.GetString("AnyPage", Constants.LocalResourceFile),
                    Services =
                        {
                            GetTreeMethod = "ItemListService/GetPages",
                            GetNodeDescendantsMethod = "ItemListService/GetPageDescendants",
                            SearchTreeMethod = "ItemListService/SearchPages",
                            GetTreeWithNodeMethod = "ItemListService/GetTreePathForPage",
                            ServiceRoot = "InternalServices",
                            SortTreeMethod = "ItemListService/SortPages"
                        }
                };
            // The default entry has an empty key and the localized AnyPage label, and starts
            // selected; an empty tab id is what ParseRuleSettings turns into Null.NullInteger.
            options.ItemList.FirstItem = new SerializableKeyValuePair<string, string>(string.Empty, options.SelectItemDefaultText);
            options.InitialState = new DnnDropDownListState
            {
                SelectedItem = options.ItemList.FirstItem
            };

            return Request.CreateResponse(HttpStatusCode.OK, options);
        }

        [HttpGet]
        public HttpResponseMessage GetRoles()
        {
            var roles = new List<object>();
            // All Users is listed first with its special id, ahead of the portal's own roles
            // sorted by name; each entry pairs a role id as key with its name as value.
            roles.Add(new { key = Globals.glbRoleAllUsers, value = "All Users" });
            foreach (var r in ServiceLocator<IRoleController, RoleController>.Instance.GetRoles(PortalSettings.PortalId).OrderBy(r => r.RoleName))
            {
                roles.Add(new { key = r.RoleID, value = r.RoleName });
            }            

            return Request.CreateResponse(HttpStatusCode.OK, roles);
        }        

        [HttpGet]
        public HttpResponseMessage GetPlugins()
        {
            // Every .js file in the connector's Scripts folder counts as a plugin except
            // connector.js; names are returned lowercased without extension, so "Events.JS"
            // becomes "events".
            var pluginFolder = Path.Combine(Globals.ApplicationMapPath, @"DesktopModules\DrameTra\Connectors\GoogleAnalytics\Scripts");

            var pluginFullPaths = Directory.GetFiles(pluginFolder, "*.js");
            var names = pluginFullPaths.Select(f => Path.GetFileNameWithoutExtension(f)?.ToLowerInvariant());
            names = names.Where(f => !string.IsNullOrEmpty(f) && f != "connector");

            return Request.CreateResponse(HttpStatusCode.OK, names);
        }
        
        #endregion
    }
}
