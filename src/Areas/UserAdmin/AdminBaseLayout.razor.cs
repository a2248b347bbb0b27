/*
 * Default admin layout: a sidebar holding NavMenu, a top row with page-supplied buttons and
 * LoginInfo, then the routed page body. The buttons come from IAdminService.LayoutButtons, which
 * pages such as CustomPage set and clear. During initialization the layout stores a redraw
 * callback in IAdminService.LayoutChangeRequest, so other code can make it re-render after
 * changing those buttons.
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

public class AdminBaseLayout : LayoutComponentBase
{

    [Inject]
    FrontHtmlService frontHtmlService { get; set; } = null;

    [Inject]
    HtmlEditorService htmlEditorService { get; set; } = null;

    [Inject]
    IAdminService layoutService { get; set; } = null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sidebar");
        builder.OpenComponent<NavMenu>(2);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "main");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "top-row px-4");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "layout-buttons flex-grow-1");
        // LayoutButtons is a delegate producing a fragment. When no page has set it, the
        // null-conditional call yields null and the button area renders empty.
        builder.AddContent(10, layoutService.LayoutButtons?.Invoke());
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n        ");
        builder.OpenComponent<LoginInfo>(12);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(13, "\r\n\r\n    ");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "content px-4");
        builder.AddContent(16, Body);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The callback is assigned, not added, so the most recently initialized layout (this one
        // or AdminPopupLayout) is the only one asked to redraw. InvokeAsync runs StateHasChanged
        // on the renderer's dispatcher, because the request may come from outside a render.
        layoutService.LayoutChangeRequest = async () =>
        await InvokeAsync(StateHasChanged);
        await base.OnInitializedAsync();
    }

}
