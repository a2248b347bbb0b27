/*
 * Bare layout for admin pages shown in a popup: it renders only the page body inside a
 * "popup-main" div, with no sidebar or top row.
 */
using AngleSharp.Dom;
using Elvavex.BlazorAdmin.Areas.UserAdmin.Pages.Shared;
using Elvavex.BlazorAdmin.Components;
using Elvavex.BlazorAdmin.Components.Auth;
using Elvavex.Web;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Elvavex.BlazorAdmin.Areas.UserAdmin;

public class AdminPopupLayout : LayoutComponentBase
{
    [Inject]
    IAdminService layoutService { get; set; } = null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "popup-main");
        builder.AddContent(2, Body);
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Registers the same redraw callback as AdminBaseLayout, replacing whatever callback was
        // stored before.
        layoutService.LayoutChangeRequest = async () =>
        await InvokeAsync(StateHasChanged);
        await base.OnInitializedAsync();
    }

}
