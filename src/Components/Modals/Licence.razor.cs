/*
 * Renders a static license dialog made of fixed markup: a logo, a text block, and external links.
 * A close link is wired to the injected modal service. Clicking it runs close, which asks the
 * service to close the current modal with the OK result. The component keeps no state of its own,
 * so every render produces the same tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.Web;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.BlazorAdmin.Components.Modals
{
    /// <summary>
    /// Licenční okno
    /// </summary>
    public class ElvavexLicense : ComponentBase
    {

        /// <summary>
        /// Služba pro komunikaci a zobrazení modalních oken
        /// </summary>
        [Inject]
        private IModalService modalService { get; set; } = default!;

        /// <summary>
        /// Vykreslení licenčního okna
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "xlegal-window");
            // AddMarkupContent inserts the string as raw HTML without encoding. Each fragment must
            // therefore be well-formed markup on its own, apart from the div opened earlier, which
            // is closed by the builder calls at the end.
            builder.AddMarkupContent(2, "<img src=\"/_content/Elvavex.Blazoradmin/css/images/legal-logo.png\" alt=\"Elvavex ElroTec\" title=\"Elvavex ElroTec\" class=\"legal-logo\">\r\n    <div class=\"cara\"></div>\r\n    ");
            builder.AddMarkupContent(3, "<div class=\"pop-txt\"><strong>REDAKČNÍ SYSTÉM PRO VLASTNÍ SPRÁVU OBSAHU</strong><br>\r\n        <span class=\"legal-txt\">\r\n            Systém je přímo vyvinut firmou ElroTec a jeho provozování a používání je podmíněno standartní\r\n            licenční smlouvou. Výslovně se zakazuje kopírování, šíření a úprava systému bez vědomí vlastníka\r\n            systému - firmy ElroTec. <a href=\"https://www.elrotec.example/licence-cms\" target=\"pop\">Více informací...</a></span></div>\r\n    <div class=\"cara bez-marginu\"></div>\r\n    ");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "odkazy");
            // Every external link targets the same named window "pop", so repeated clicks reuse
            // one browser window or tab instead of opening new ones.
            builder.AddMarkupContent(6, "<a href=\"https://www.elrotec.example/licence-cms\" target=\"pop\" class=\"tlac\">LICENČNÍ UJEDNÁNÍ</a>\r\n        ");
            builder.AddMarkupContent(7, "<a href=\"https://www.elrotec.example\" target=\"pop\" class=\"tlac\">O ELROTEC</a>\r\n        ");
            builder.AddMarkupContent(8, "<a href=\"https://www.elrotec.example/zakaznik\" target=\"pop\" class=\"tlac\">INFO PRO ZÁKAZNÍKY</a>\r\n        ");
            builder.OpenElement(9, "a");
            // The javascript:void(0) href keeps the anchor from navigating, so only the onclick
            // callback acts.
            builder.AddAttribute(10, "href", "javascript:void(0);");
            // Creating the callback with this as the receiver makes Blazor re-render this
            // component after close completes.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
            builder.AddAttribute(12, "class", "zavrit");
            builder.AddMarkupContent(13, "ZAVŘÍT");
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n        <div class=\"cl\"></div>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Zavře licenční okno
        /// </summary>
        private Task close()
        {
            // Returning the service's task lets the event callback await the close. The button
            // type is always OK, whatever the user read.
            return modalService.CloseAsync(ModalButtonType.OK);
        }
    }
}
