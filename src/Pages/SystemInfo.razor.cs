/*
 * An authorized diagnostics page, reachable at two routes, rendered inside a DevPage. It shows the
 * current environment's type and paths, the logged-in user name, and the app state's current page,
 * site and repository. The text sits in a child-content fragment of a ContentProperty named
 * "Content", which is itself the DevPage's child content.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Blazorise;
using Elvavex.Helpers;
using Microsoft.AspNetCore.Authorization;
using Elvavex.Authentication;
using Elvavex.BlazorAdmin.Components;
using Elvavex.BlazorAdmin.State;

namespace Elvavex.BlazorAdmin.Pages
{
    [Route("/systeminfo")]
    [Route("/adminapp/systeminfo")]
    [Layout(typeof(Shared.MainLayout))]
    [Authorize]
    public class SystemInfo : DevComponentBase<AppState>
    {
        [Inject] IElvavexAuthService authService { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each source position keeps a fixed sequence number, counting on through the nested
            // fragments, so the renderer can diff this content between renders.
            builder.OpenComponent<DevPage>(0);
            builder.AddComponentParameter(1, "Title", "System info");
            builder.AddComponentParameter(2, "Description", "");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(pageContent =>
            {
                pageContent.OpenComponent<ContentProperty>(4);
                pageContent.AddComponentParameter(5, "Name", "Content");
                pageContent.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(7, "div");
                    content.AddMarkupContent(8, "\r\n            Environment type: ");
                    // Shows the full runtime type name of the current environment object.
                    content.AddContent(9, Environment.Current.GetType().FullName);
                    content.AddMarkupContent(10, " <br>\r\n            BinDir: ");
                    content.AddContent(11, Environment.Current.BinDirectory);
                    content.AddMarkupContent(12, " <br>\r\n            Cms_Data dir: ");
                    content.AddContent(13, Environment.Current.CmsDataPhysicalPath);
                    content.AddMarkupContent(14, " <br>\r\n            Auth: ");
                    content.AddContent(15, authService.LoggedUsername());
                    content.AddMarkupContent(16, " <br>\r\n\r\n            State: <br>\r\n            Page: ");
                    // AddContent renders each state value as encoded text from its string form.
                    content.AddContent(17, State.CurrentPage);
                    content.AddMarkupContent(18, " <br>\r\n            Site: ");
                    content.AddContent(19, State.CurrentSite);
                    content.AddMarkupContent(20, " <br>\r\n            Repository: ");
                    content.AddContent(21, State.CurrentRepository);
                    content.AddMarkupContent(22, " <br>");
                    content.CloseElement();
                }));
                pageContent.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
