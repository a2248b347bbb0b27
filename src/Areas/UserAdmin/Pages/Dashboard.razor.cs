
/*
 * Admin home page at "/admin". It hands a block of constant welcome markup to TemplatedAdminPage
 * for site "base" under the code name "Admin.Dashboard". The markup holds a greeting with usage
 * hints and contact details, a row of quick links, and a frame with current operating information.
 * There is no state or data loading; every change is an edit to the markup strings.
 */
using Elvavex.BlazorAdmin.Components.Admin;
using Elvavex.Config;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;

namespace Elvavex.BlazorAdmin.Areas.UserAdmin.Pages;

[AdminAuthorize]
[Route("/admin")]
public class Dashboard : ComponentBase
{

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TemplatedAdminPage>(0);
        builder.AddComponentParameter(1, "SiteName", "base");
        builder.AddComponentParameter(2, "CodeName", "Admin.Dashboard");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)renderContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// AddMarkupContent inserts these strings as raw HTML without encoding, so any markup in them
    /// renders as written and must stay well formed.
    /// </summary>
    void renderContent(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(4, "<div class=\"dash-txt\"><h4>Vítáme Vás v administračním rozhraní redakčního systému Elvavex.<br><span>Nyní můžete spravovat Váš web.</span></h4><br>\r\n        Nejčastější možností úprav je návrat na stránky (vidíte web jako běžný návštěvník) a při pohybu kurzorem myši po jednotlivých prvcích stránky se Vám ukazuje ikonka pro editaci.<br>\r\n        Když se ikona nezobrazí, jedná se o prvek, který nemáte možnost upravit. S takovou úpravou se na nás obraťte buď telefonicky (<a href=\"tel:+420000000000\">+420 000 000 000</a>),\r\n        nebo e-mailem na <a href=\"mailto:info@vendor.example\">info@vendor.example</a>.<br><br>\r\n        <strong>Přejeme příjemnou práci...</strong></div>\r\n    ");
        // The first two links stay inside the app: the public site root and the FileManager page
        // route. Each remaining link opens in a named browser window, so clicking it again reuses
        // that window instead of opening a new one.
        builder.AddMarkupContent(5, "<div class=\"dash-icons\"><a href=\"/\"><span>JÍT NA STRÁNKY</span></a>\r\n        <a href=\"/admin/file-manager\"><span>SPRÁVCE SOUBORŮ</span></a>\r\n        <a href=\"https://analytics.google.com/analytics/\" target=\"analytics\"><span>STATISTIKA NÁVŠTĚVNOSTI</span></a>\r\n        <a href=\"https://admin.aspify.com\" target=\"aspify\"><span>ADMINISTRACE HOSTINGU - ASPIFY</span></a>\r\n        <a href=\"https://mail.vendor.example\" target=\"mail\"><span>E-MAILOVÉ SCHRÁNKY</span></a>\r\n        <a href=\"https://www.vendor.example/zakaznik\" target=\"zakaznik\"><span>ZÁKAZNICKÁ SEKCE</span></a></div>\r\n    ");
        // The frame loads an external page at render time, so this block shows whatever that page
        // serves.
        builder.AddMarkupContent(6, "<div class=\"dash-info\"><h4>Aktuální informace k provozu systému</h4>\r\n        <div class=\"frame\"><iframe src=\"https://www.vendor.example/info\"></iframe></div></div>");
    }

}
