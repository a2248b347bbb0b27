/*
 * Shows one report rendered as HTML inside a div with the report-preview class, chosen by the site
 * name and report UUID in the route. The HTML is loaded only after the base parameter handling has
 * run.
 */
using Elvavex.BlazorAdmin.Shared;
using Elvavex.Web;
using Elvavex.Web.Services;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.BlazorAdmin.Areas.SysAdmin.Pages.Site 
{
    [SysAdminAuthorize]
    [Layout(typeof(EmptyLayout))]
    [Route("/sys/site/report-preview/{siteName}/{reportUUID}")]
    public class ReportPreview : ComponentBase
    {
        [Inject]
        ReportService reportManager { get; set; } = null;
        [Parameter]
        public string SiteName { get; set; }
        [Parameter]
        public string ReportUUID { get; set; }


        /// <summary>
        /// Added as raw markup rather than encoded text, so the report's HTML tags render as
        /// elements.
        /// </summary>
        string previewHtml = null;


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "report-preview");
            builder.AddContent(2, new MarkupString(previewHtml));
            builder.CloseElement();
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);

            if (!string.IsNullOrEmpty(ReportUUID))
            {
                // Get takes the UUID first and the site name second, which is the reverse of the
                // route order.
                var item = reportManager.Get(ReportUUID, SiteName);

                // A report that does not exist (any more) shows an empty preview.
                previewHtml = item == null ? null : await reportManager.GetAsHtml(item, null, true);
                // The base call has rendered already, before the HTML was loaded.
                StateHasChanged();
            }
        }
    }
}
