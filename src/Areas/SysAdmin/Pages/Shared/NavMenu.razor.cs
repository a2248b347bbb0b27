/*
 * Builds the SysAdmin sidebar by rendering one Blazorise Sidebar from a fixed SidebarInfo tree of
 * brand text, top-level entries and their sub-entries, and captures the rendered Sidebar instance
 * into a field.
 */
using System.Collections.Generic;
using Blazorise;
using Blazorise.Sidebar;
using Elvavex.BlazorAdmin.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Areas.SysAdmin.Pages.Shared;

public class NavMenu : ComponentBase
{
    /// <summary>
    /// Filled by the reference capture once the Sidebar has rendered, so it is null before the
    /// first render.
    /// </summary>
    Sidebar sidebar;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Sidebar>(0);
        builder.AddComponentParameter(1, "Data", sidebarInfo);
        builder.AddComponentReferenceCapture(2, component => sidebar = (Sidebar)component);
        builder.CloseComponent();
    }

    /// <summary>
    /// Built once per component instance and passed to the Sidebar as Data on every render; the To
    /// paths have no leading slash. Entries with SubItems have no To, so only their children link
    /// to pages, for example Debug &gt; Icons leads to sys/debug/icons, the route of the Icons
    /// page. The Site entry gives its icon as a class string rather than an IconName value.
    /// </summary>
    SidebarInfo sidebarInfo = new SidebarInfo
    {
        Brand = new SidebarBrandInfo { Text = "Elvavex SysAdmin" },
        Items = new List<SidebarItemInfo>
            {
                new SidebarItemInfo { To = "sys/", Text = "Dashboard", Icon = IconName.Home},
                new SidebarItemInfo
                {
                    Text = "Authentication", Icon = IconName.User,
                    SubItems = new List<SidebarItemInfo>
                    {
                        new SidebarItemInfo { To = "sys/auth/config", Text = "Config" },
                        new SidebarItemInfo { To = "sys/auth/users", Text = "Users" }
                    }
                },
                new SidebarItemInfo
                {
                    Text = "Site", Icon = "fa-sitemap",
                    SubItems = new List<SidebarItemInfo>
                    {
                        new SidebarItemInfo { To = "sys/site/mails", Text = "Mails" },
                        new SidebarItemInfo { To = "sys/site/reports", Text = "Reports" }
                    }
                },
                new SidebarItemInfo
                {
                    Text = "Debug", Icon = IconName.Beer,
                    SubItems = new List<SidebarItemInfo>
                    {
                        new SidebarItemInfo { To = "sys/debug/messages", Text = "Messages" },
                        new SidebarItemInfo { To = "sys/debug/session", Text = "Session info" },
                        new SidebarItemInfo { To = "sys/debug/icons", Text = "Icons" }
                    }
                }
            }
    };
}
