/*
 * Admin page at "/admin/file-manager" that shows a heading and the file manager component rooted
 * at the "Media" location.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Blazorise.TreeView;
using Elvavex.Contents;
using Elvavex.Web;
using Elvavex.Web.Services;
using Elvavex.WebModules;

namespace Elvavex.BlazorAdmin.Areas.UserAdmin.Pages;

[AdminAuthorize]
[Route("/admin/file-manager")]
public class FileManager : ComponentBase
{

    [Inject]
    IModalService modalService { get; set; } = null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Správce souborů</h3>\r\n\r\n");
        // The global-qualified name selects the component, because this page class is itself named
        // FileManager.
        builder.OpenComponent<global::Elvavex.BlazorAdmin.Components.Admin.FileManager>(1);
        builder.AddComponentParameter(2, "RootLocation", "Media");
        builder.CloseComponent();
    }
}
