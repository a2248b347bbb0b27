/*
 * Generic admin page whose title and content come from an IAdminPageService looked up by
 * ImplementationKey in AdminPageService. Each time parameters are set, it resolves the service,
 * publishes the service's Head as the layout's buttons, and passes the URL tail as
 * RequestParameters. Rendering shows the page title and body, or an error line when the key is
 * unknown. On disposal it withdraws its buttons, but only if no other page has replaced them.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Contents;
using Elvavex.Config;
using Elvavex.Web.Services;
using Elvavex.Web.Helpers;


namespace Elvavex.BlazorAdmin.Areas.UserAdmin.Pages;

[AdminAuthorize]
[Route("/admin/sitepage/{SiteName}/{ImplementationKey}")]
[Route("/admin/page/{ImplementationKey}")]
[Route("/admin/page/{ImplementationKey}/{*param}")]
public class CustomPage : ComponentBase, IDisposable
{
    [Parameter]
    public string SiteName { get; set; }

    [Parameter]
    public string ImplementationKey { get; set; }

    /// <summary>
    /// Filled only by the catch-all "{*param}" route; on the other routes it stays null.
    /// </summary>
    [Parameter]
    public string Param { get; set; }

    [Inject]
    IAdminService layoutService { get; set; } = null;

    [Inject]
    AdminPageService adminPageService { get; set; } = null;

    IAdminPageService pageService;
    /// <summary>
    /// Kept so Dispose can check by reference whether the layout still shows this page's buttons.
    /// </summary>
    Func<RenderFragment> buttons;

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);

        // The two "/admin/page" routes carry no SiteName, so it falls back to "base".
        if (string.IsNullOrEmpty(SiteName)) SiteName = "base";

        pageService = adminPageService.GetPageService(ImplementationKey);
        if (pageService != null)
        {
            // The delegate reads pageService when the layout invokes it, so it always shows the
            // Head of the service resolved last.
            layoutService.LayoutButtons = buttons = () => pageService?.Head;

            // Empty segments are dropped. For example, Param "a//b/" gives ["a", "b"], while a
            // null or blank Param gives an empty array.
            pageService.RequestParameters = string.IsNullOrWhiteSpace(Param) ? [] : Param.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }
        // An unknown key shows no head buttons, not those of the page before.
        else layoutService.LayoutButtons = null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (pageService == null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-danger");
            builder.AddContent(2, "Cannot find registered IAdminPageService with key '" + ImplementationKey + "'");
            builder.AddContent(3, ";)");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(4, "h3");
            builder.AddContent(5, pageService.PageContext.PageTitle);
            builder.CloseElement();
            builder.AddContent(6, pageService.Body);
        }
    }

    /// <summary>
    /// Leaving for a page that sets no head buttons of its own takes this page's buttons away.
    /// </summary>
    public void Dispose()
    {
        if (layoutService.LayoutButtons == buttons) layoutService.LayoutButtons = null;
    }

}
