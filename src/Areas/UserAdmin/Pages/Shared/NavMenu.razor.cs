/*
 * Admin sidebar menu. During initialization it checks through AuthHelper whether the user is a
 * system admin and builds the sidebar data: a fixed brand text plus items from UserAdminService.
 * Rendering shows the Blazorise Sidebar and, for system admins, the SysAdmin NavMenu below it.
 */
using System.Threading.Tasks;
using Blazorise.Sidebar;
using Elvavex.BlazorAdmin.Services;
using Elvavex.Web.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.BlazorAdmin.Areas.UserAdmin.Pages.Shared;

public class NavMenu : ComponentBase
{
    SidebarInfo sidebarInfo;
    bool isSysAdmin = false;

    [Inject]
    protected UserAdminService userAdminService { get; set; }
    [Inject]
    protected AuthenticationStateProvider authenticationStateProvider { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Sidebar>(0);
        builder.AddComponentParameter(1, "Data", sidebarInfo);
        builder.CloseComponent();
        // A system admin also gets the system admin's menu.
        if (isSysAdmin)
        {
            builder.OpenComponent<SysAdmin.Pages.Shared.NavMenu>(2);
            builder.CloseComponent();
        }
    }

    protected override Task OnInitializedAsync()
    {

        // Evaluated once per component instance, so a role change shows only after the menu is
        // created again.
        isSysAdmin = AuthHelper.IsSysAdmin(authenticationStateProvider);
        sidebarInfo = new()
        {
            Brand = new()
            {
                Text = "Elvavex Admin"
            },
            Items = userAdminService.GetSidebarItems()
        };

        return base.OnInitializedAsync();
    }


}
