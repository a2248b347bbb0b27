/*
 * Lists report configurations in a PersistableListPage grid with columns for name, site and data
 * file, plus row actions for an in-page preview, development and PDF previews in other windows,
 * and deletion. The in-page preview works through the previewHtml field: a row's preview button
 * loads the report HTML into it, the Modal is visible whenever the field is non-null, and the
 * modal's close button sets it back to null. The list page object reaches each row's actions from
 * the Columns fragment, so deletion goes through it.
 */
using Blazorise;
using Elvavex.BlazorAdmin.Components.Admin;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.BlazorAdmin.Areas.SysAdmin.Pages.Site
{
    [SysAdminAuthorize]
    [Route("/sys/site/reports")]
    public class Reports : ComponentBase
    {
        /// <summary>
        /// Controls the modal: null means hidden, and any string means shown with that HTML in the
        /// body.
        /// </summary>
        string previewHtml = null;

        [Inject]
        ReportService reportManager { get; set; } = null;
        [Inject]
        IModalService modalService { get; set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Configurace tiskových sestav</h3>\r\n\r\n");

            // Sequence numbers run from 1 to 66 across the helper methods, so every frame keeps a
            // fixed literal number; keep them as literals so the renderer can match frames between
            // renders.
            builder.OpenComponent<Modal>(1);
            builder.AddComponentParameter(2, "Visible", previewHtml != null);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)renderPreviewModal);
            builder.CloseComponent();

            builder.AddMarkupContent(18, "\r\n\r\n");

            builder.OpenComponent<PersistableListPage<ReportConfig>>(19);
            // The Columns parameter receives the list page object, and the nested lambda turns it
            // into a fragment that renders the columns with that page in scope.
            builder.AddAttribute(20, "Columns", (RenderFragment<IPersistableListPage>)(page => columns => renderColumns(columns, page)));
            builder.CloseComponent();
        }

        void renderPreviewModal(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ModalContent>(4);
            builder.AddComponentParameter(5, "Centered", true);
            builder.AddComponentParameter(6, "Size", ModalSize.ExtraLarge);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ModalHeader>(8);
                content.AddAttribute(9, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<CloseButton>(10);
                    // Clearing previewHtml hides the modal; because the callback is created with
                    // this as its receiver, the component re-renders after the handler runs.
                    header.AddComponentParameter(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => previewHtml = null));
                    header.CloseComponent();
                }));
                content.CloseComponent();

                content.AddMarkupContent(12, "\r\n        ");

                content.OpenComponent<ModalBody>(13);
                content.AddAttribute(14, "ChildContent", (RenderFragment)(body =>
                {
                    // Keeps the body empty while the modal is rendered hidden with no HTML.
                    if (previewHtml != null)
                    {
                        body.OpenElement(15, "div");
                        body.AddAttribute(16, "class", "report-preview-popup");
                        body.AddContent(17, new MarkupString(previewHtml));
                        body.CloseElement();
                    }
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        void renderColumns(RenderTreeBuilder builder, IPersistableListPage page)
        {
            // The name column is built from the report UUID by the list page's LinkColumn helper.
            builder.AddContent(21, page.LinkColumn<ReportConfig>(it => it.UUID, "Název", null, null, false));
            builder.AddMarkupContent(22, "\r\n        ");

            builder.OpenComponent<DevGridColumn<ReportConfig>>(23);
            builder.AddComponentParameter(24, "Property", (System.Linq.Expressions.Expression<Func<ReportConfig, object>>)(it => it.SiteName));
            builder.AddComponentParameter(25, "Title", "Site");
            builder.CloseComponent();
            builder.AddMarkupContent(26, "\r\n        ");

            builder.OpenComponent<DevGridColumn<ReportConfig>>(27);
            builder.AddComponentParameter(28, "Property", (System.Linq.Expressions.Expression<Func<ReportConfig, object>>)(it => it.DataFile));
            builder.AddComponentParameter(29, "Title", "Data file or view name");
            builder.CloseComponent();
            builder.AddMarkupContent(30, "\r\n\r\n        ");

            builder.OpenComponent<DevGridColumn<ReportConfig>>(31);
            builder.AddComponentParameter(32, "Title", "Akce");
            // The Akce column has no Property; its template builds each row's action buttons from
            // that row's ColumnTemplateModel.
            builder.AddAttribute(33, "ColumnTemplate", (RenderFragment<ColumnTemplateModel<ReportConfig>>)(context => actions => renderActions(actions, page, context)));
            builder.CloseComponent();
        }

        void renderActions(RenderTreeBuilder builder, IPersistableListPage page, ColumnTemplateModel<ReportConfig> context)
        {
            // Captured per row, so every button and link below acts on this row's report config.
            var item = context.Item;

            builder.OpenComponent<Button>(34);
            // Loads this report's HTML into the in-page modal through preview.
            builder.AddComponentParameter(35, "Clicked", EventCallback.Factory.Create(this, () => preview(item)));
            builder.AddComponentParameter(36, "Color", Color.Primary);
            builder.AddComponentParameter(37, "Class", "p-1");
            builder.AddComponentParameter(38, "title", "Náhled sestavy");
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<Icon>(40);
                button.AddComponentParameter(41, "Name", IconName.Eye);
                button.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(42, "\r\n                ");

            builder.OpenElement(43, "a");
            // Site name and UUID are appended as path segments, so site main with UUID r1 gives
            // /sysadmin/report/preview/main/r1; the named target reuses one browser window for
            // these previews.
            builder.AddAttribute(44, "href", "/sysadmin/report/preview/" + item.SiteName + "/" + item.UUID);
            builder.AddAttribute(45, "target", "design");
            builder.AddAttribute(46, "title", "Náhled pro vývoj");
            builder.AddAttribute(47, "class", "btn btn-primary p-1");
            builder.OpenComponent<Icon>(48);
            builder.AddComponentParameter(49, "Name", IconName.Code);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n                ");

            builder.OpenElement(51, "a");
            // Uses the same path scheme under previewpdf and opens it in a separate window named
            // pdf.
            builder.AddAttribute(52, "href", "/sysadmin/report/previewpdf/" + item.SiteName + "/" + item.UUID);
            builder.AddAttribute(53, "target", "pdf");
            builder.AddAttribute(54, "title", "Náhled pdf");
            builder.AddAttribute(55, "class", "btn btn-primary p-1");
            builder.OpenComponent<Icon>(56);
            builder.AddComponentParameter(57, "Name", IconName.FilePdf);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n                ");

            builder.OpenComponent<Button>(59);
            // Deletion goes through the list page object received in the Columns fragment.
            builder.AddComponentParameter(60, "Clicked", EventCallback.Factory.Create(this, () => page.DeleteItem<ReportConfig>(item)));
            builder.AddComponentParameter(61, "Color", Color.Secondary);
            builder.AddComponentParameter(62, "Class", "p-1 ml-1");
            builder.AddComponentParameter(63, "title", "Smazat nstavení sestavy");
            builder.AddAttribute(64, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<Icon>(65);
                button.AddComponentParameter(66, "Name", IconName.Delete);
                button.CloseComponent();
            }));
            builder.CloseComponent();
        }

        async Task preview(ReportConfig item)
        {
            // GetAsHtml is awaited before any render, so the modal appears only once the HTML is
            // there; InvokeAsync runs StateHasChanged on the renderer's dispatcher after the
            // await.
            previewHtml = await reportManager.GetAsHtml(item, null, true);
            await InvokeAsync(StateHasChanged);
        }
    }
}
