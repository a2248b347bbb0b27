/*
 * Turns the sidebar service's items into SidebarItemInfo objects. Each item is copied member by
 * member except SubItems, an int icon becomes an IconName, and sub-items are converted
 * recursively.
 */
using System.Collections.Generic;
using Elvavex.Helpers;
using System.Linq;
using Blazorise;
using Blazorise.Sidebar;
using Elvavex.Web.Services;

namespace Elvavex.BlazorAdmin.Services
{
    public class UserAdminService
    {
        private SidebarService sideBarService;
        public UserAdminService(SidebarService sideBarService)
        {
            this.sideBarService = sideBarService;
        }

        public virtual List<SidebarItemInfo> GetSidebarItems() => sideBarService.GetSidebarItems().Select(it => convertItem(it)).ToList();
        private static SidebarItemInfo convertItem(SidebarItem source)
        {
            var item = new SidebarItemInfo();
            ReflectionHelper.ClonePropertiesAndFields(source, item, it => it.Name != nameof(item.SubItems));
            // Only an int icon is cast to IconName, and any other icon value is left as the copy
            // above set it.
            if (source.Icon is int) item.Icon = (IconName)(int)source.Icon;
            // A null sub-item list stays null.
            item.SubItems = source.SubItems?.Select(it => convertItem(it)).ToList();
            return item;
        }

    }
}
