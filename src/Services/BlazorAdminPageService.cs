/*
 * Supplies the admin page shell by overriding three HTML hooks of the base admin page service. The
 * head and script hooks return fixed markup wrapped in tasks that are already complete. The body
 * start hook prerenders the layout body component on the server. The front request state service
 * passed to the constructor is kept only for that body component, and the keyed page service
 * factory goes to the base class.
 */
using Elvavex.Web;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Services
{
    public class BlazorAdminPageService : Elvavex.Web.Services.AdminPageService
    {
        private Elvavex.Web.Services.FrontRequestInfoService frontRequestInfoService;

        public BlazorAdminPageService(Common.KeyDependencyFactory<IAdminPageService, string> pageServices, Elvavex.Web.Services.FrontRequestInfoService frontRequestInfoService) : base(pageServices)
        {
            this.frontRequestInfoService = frontRequestInfoService;
        }

        /// <summary>
        /// The markup is returned as an HtmlString so the tags are written as raw markup and not
        /// HTML-encoded. The first tag loads the Blazor Server client script.
        /// </summary>
        public override Task<IHtmlContent> HtmlScripts(IHtmlHelper htmlHelper)
        {
            return Task.FromResult((IHtmlContent)new HtmlString(@"
    <script src=""/_framework/blazor.server.js""></script>
    <script src=""/_content/elvavex.core.web/js/web-tools.min.js"" ></script>


    <script src=""/_content/blazorise/blazorise.js""></script>
    <script src=""/_content/blazorise.bootstrap/blazorise.bootstrap.js""></script>
    
    
    
    <script src=""/_content/elvavex.blazoradmin/js/user-admin.js""></script>
    
    <script src=""/_content/Elvavex.Core.Web/js/tinymce/tinymce.min.js""></script>
    <script src=""/_content/Elvavex.Core.Web/js/tinymce/tinymce-blazor.js""></script>
"));
        }

        public override Task<IHtmlContent> HtmlBodyStart(IHtmlHelper htmlHelper)
        {
            // ServerPrerendered first emits static HTML and then connects it to the server
            // circuit. The anonymous object sets the component's FrontInfo parameter to the state
            // read at the moment of this call.
            return htmlHelper.RenderComponentAsync<Elvavex.BlazorAdmin.Components.Internal._UserAdminLayoutBody>(
                RenderMode.ServerPrerendered,
                 new { FrontInfo = frontRequestInfoService.GetState() }
                );
        }

        /// <summary>
        /// The base href of "/" makes relative URLs in the admin app resolve from the site root.
        /// </summary>
        public override Task<IHtmlContent> HtmlHead(IHtmlHelper htmlHelper)
        {
            return Task.FromResult((IHtmlContent)new HtmlString(@"
    <meta charset=""utf-8"" />
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />
    <title>Elvavex admin</title>
    <base href=""/"" />

    <link href=""/_content/blazorise/blazorise.css"" rel=""stylesheet"" />
    <link href=""/_content/blazorise.bootstrap/blazorise.bootstrap.css"" rel=""stylesheet"" />
    <link href=""/_content/blazorise.sidebar/blazorise.sidebar.css"" rel=""stylesheet"" />
    <link href=""/_content/blazorise.treeview/blazorise.treeview.css"" rel=""stylesheet"" />

    <link rel=""stylesheet"" href=""https://use.fontawesome.com/releases/v5.12.0/css/all.css"">

    <link href=""/_content/elvavex.blazoradmin/css/elvavex-useradmin.css"" rel=""stylesheet"" />


    <link href=""/admin.css"" rel=""stylesheet"" />                
                "));
        }
    }
}
