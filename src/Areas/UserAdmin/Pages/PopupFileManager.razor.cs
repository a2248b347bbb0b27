/*
 * File picker shown in the popup layout. IFileManagerService renders the manager with fileSelect
 * as its selection callback. When a file is picked, the page calls the browser function
 * window.filePickerCallback with the file URL, the bare file name, and the popup's own query
 * parameters.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;

using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Web;
using Elvavex.Web.Services;
using Blazorise;
using Elvavex.WebModules;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.Net.Http.Headers;

namespace Elvavex.BlazorAdmin.Areas.UserAdmin.Pages;

[Layout(typeof(AdminPopupLayout))]
[AdminAuthorize]
[Route("/admin/popup-file-manager")]
public class PopupFileManager : ComponentBase
{
    [Inject]
    FrontHtmlService frontHtmlService { get; set; } = null;

    [Inject]
    IJSRuntime JSRuntime { get; set; } = null;

    [Inject]
    NavigationManager navManager { get; set; } = null;

    [Inject]
    IFileManagerService fileManagerService { get; set; } = null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "popup-file-manager");
        builder.AddContent(2, fileManagerService.RenderManager(fileSelect));
        builder.AddMarkupContent(3, ";\r\n");
        builder.CloseElement();
    }

    protected async Task fileSelect(string url)
    {
        // For example, "/Media/img/logo.png" gives "logo".
        string name = Path.GetFileNameWithoutExtension(url);
        var uri = navManager.ToAbsoluteUri(navManager.Uri);
        // Each query key keeps only its first value; for example "?field=src&type=image" becomes
        // {field: "src", type: "image"}.
        Dictionary<string, string> pars = QueryHelpers.ParseQuery(uri.Query).ToDictionary(it => it.Key, it => it.Value.FirstOrDefault());
        // The returned value is ignored. If the function is missing in the page, the call fails
        // with a JSException.
        await JSRuntime.InvokeAsync<object>("window.filePickerCallback", url, name, pars);
    }



}
