/*
 * Root component of the admin Blazor app. It cascades FrontInfo to everything below, wraps the
 * tree in an authentication-state cascade, and then routes. Routes are looked up in the assembly
 * of AdminBaseLayout plus AdminPageService.AditionalRouterAssemblies. A matched page goes through
 * AuthorizeRouteView, which shows a login prompt with DevLogin when the user is not authorized.
 * Unmatched addresses get a not-found message inside AdminBaseLayout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Elvavex.BlazorAdmin.Components;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Services;

namespace Elvavex.BlazorAdmin.Areas.UserAdmin;

public class AdminApp : ElvavexAppBase
{

    /// <summary>
    /// The FrontInfo cascade is outermost so routed pages and layouts can receive it, and
    /// CascadingAuthenticationState sits inside it so AuthorizeRouteView gets the auth state.
    /// Sequence numbers are unique literals across all the fragments of this component, which lets
    /// Blazor's diff match frames; keep each one fixed to its call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<FrontRequestInfo>>(0);
        builder.AddComponentParameter(1, "Value", FrontInfo);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(authBuilder =>
        {
            authBuilder.OpenComponent<CascadingAuthenticationState>(3);
            authBuilder.AddAttribute(4, "ChildContent", (RenderFragment)renderRouter);
            authBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void renderRouter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(5);
        builder.AddComponentParameter(6, "AppAssembly", typeof(AdminBaseLayout).Assembly);
        // Pages in these extra assemblies are routable only because they are listed here next to
        // the layout's own assembly.
        builder.AddComponentParameter(7, "AdditionalAssemblies", AdminPageService.AditionalRouterAssemblies);
        builder.AddAttribute(8, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)renderFound);
        builder.AddAttribute(17, "NotFound", (RenderFragment)renderNotFound);
        builder.CloseComponent();
    }

    RenderFragment renderFound(Microsoft.AspNetCore.Components.RouteData routeData) => builder =>
    {
        // AuthorizeRouteView checks the matched page's authorization before rendering it. It uses
        // AdminBaseLayout unless the page declares its own layout, as PopupFileManager does with
        // AdminPopupLayout.
        builder.OpenComponent<AuthorizeRouteView>(9);
        builder.AddComponentParameter(10, "RouteData", routeData);
        builder.AddComponentParameter(11, "DefaultLayout", typeof(AdminBaseLayout));
        // The authentication state passed in is ignored, so every unauthorized visitor gets the
        // same prompt.
        builder.AddAttribute(12, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => renderNotAuthorized));
        builder.AddAttribute(15, "Authorizing", (RenderFragment)(authorizing => authorizing.AddMarkupContent(16, "<p>Kontrola přihlášení.</p>")));
        builder.CloseComponent();
    };

    void renderNotAuthorized(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(13, "<p>Přihlášení</p>\r\n                        ");
        builder.OpenComponent<DevLogin>(14);
        builder.CloseComponent();
    }

    /// <summary>
    /// Wrapping the message in AdminBaseLayout keeps the sidebar and top row visible on unknown
    /// addresses.
    /// </summary>
    void renderNotFound(RenderTreeBuilder builder)
    {
        builder.OpenComponent<LayoutView>(18);
        builder.AddComponentParameter(19, "Layout", typeof(AdminBaseLayout));
        builder.AddAttribute(20, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(21, "<p>Stránka nebyla nalezena.</p>")));
        builder.CloseComponent();
    }

}
