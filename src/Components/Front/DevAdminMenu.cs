/*
 * Renders an admin toolbar on front-end pages, with a logo and menu entries that open modal
 * dialogs for the license, page SEO settings, page creation and page editing. OnInitializedAsync
 * loads the user's full name, the form sidebar links and the pages without a menu inside a
 * withoutRender() scope. It then tries to restore the AdminMenuModel that saveDataInPrerender
 * persisted under the AdminMenu key, and asks for a render. showSettings uses that model to
 * rebuild the SEO object in the interactive pass from stored identifiers and field values. The
 * sysadmin section and HTML block editing depend on isSysadmin.
 */
using Elvavex.Authentication;
using Elvavex.BlazorAdmin.Components.Modals;
using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.BlazorAdmin.Models;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Hosting;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Front;

public class DevAdminMenu : FrontComponentBase
{
    [Inject]
    private FrontRequestInfoService frontRequestService { get; set; } = null!;
    [Inject]
    private SidebarService sideBarService { get; set; } = null!;
    [Inject]
    private IElvavexAuthService authService { get; set; } = null!;
    [Inject]
    private IHostApplicationLifetime AppLifetime { get; set; } = null!;
    [Inject]
    private MenuManager menuManager { get; set; } = null!;
    [Inject]
    private IPageManager pageManager { get; set; } = null!;

    /// <summary>
    /// Stays empty when no logged user or no FullName is returned.
    /// </summary>
    string fullName = "";
    /// <summary>
    /// Flattened sub-items of the form sidebar services; null before initialization, which the
    /// render treats as empty.
    /// </summary>
    IEnumerable<SidebarItem> formItems;
    /// <summary>
    /// Materialized with ToList so that rendering does not query the menu manager again.
    /// </summary>
    IEnumerable<Page> pagesWithoutMenu;
    /// <summary>
    /// Carries SEO identifiers and field values across the prerender/interactive boundary; null
    /// until restored from PrerenderState or built in saveDataInPrerender.
    /// </summary>
    AdminMenuModel model = null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only the loading placeholder is rendered in this state, so the toolbar markup is not
        // built.
        if (!StateLoaded)
        {
            builder.AddContent(0, ComponentLoading());
        }
        else
        {
            // Sequence numbers are fixed literals for each call site, as Blazor's diffing expects;
            // loop bodies reuse the same numbers on every iteration.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "dev-component");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "admin-bar");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "admin-logo");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showLicense));
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "admin-menu");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "admin-menu-item settings");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showSettings));
            builder.AddMarkupContent(13, "<span>NASTAVENÍ</span>");
            builder.CloseElement();

            // The forms section is emitted only when at least one form sub-item exists.
            if (formItems?.Any() ?? false)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "admin-menu-item forms sub");
                builder.AddAttribute(16, "href", "#");
                builder.AddMarkupContent(17, "<span>FORMULÁŘE</span>\r\n");
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "admin-submenu");
                foreach (var item in formItems)
                {
                    builder.OpenElement(20, "a");
                    builder.AddAttribute(21, "href", item.To);
                    builder.AddContent(22, item.Text);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "admin-menu-item pages sub");
            builder.AddMarkupContent(25, "<span>ADMIN MENU</span>\r\n");
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "admin-submenu");
            builder.OpenElement(28, "a");
            builder.AddAttribute(29, "class", "");
            builder.AddAttribute(30, "href", "javascript:void(0);");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, addPage));
            builder.AddMarkupContent(32, "Přidat novou stránku");
            builder.CloseElement();
            // Each link is built against the current site; the text falls back to Name when
            // PageTitle is null.
            foreach (var p in pagesWithoutMenu)
            {
                builder.OpenElement(33, "a");
                builder.AddAttribute(34, "href", p.GetPageUrl(site));
                builder.AddContent(35, p.PageTitle ?? p.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (isSysadmin)
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "admin-menu-item pages sub");
                builder.AddMarkupContent(38, "<span>SYS MENU</span>\r\n");
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "admin-submenu");
                builder.AddMarkupContent(41, "<a href=\"/sys/\">Cluster</a>\r\n");
                builder.AddMarkupContent(42, "<a href=\"/sys/auth/users\">Users</a>\r\n");
                builder.OpenElement(43, "a");
                builder.AddAttribute(44, "href", "javascript:void(0);");
                builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, editPage));
                builder.AddContent(46, "Edit page");
                builder.CloseElement();
                builder.AddMarkupContent(47, "\r\n");
                builder.OpenElement(48, "a");
                builder.AddAttribute(49, "href", "javascript:void(0);");
                // Only requests host shutdown through IHostApplicationLifetime; nothing in this
                // component starts the process again.
                builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AppLifetime.StopApplication()));
                builder.AddContent(51, "Restart web");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "admin-menu-htmlblock");
            builder.OpenComponent<DevHtmlBlock>(54);
            builder.AddComponentParameter(55, "Name", "SYS_MENU");
            // The SYS_MENU block is rendered for every user, but only sysadmins can edit it.
            builder.AddComponentParameter(56, "AllowEdit", isSysadmin);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(57, "<div class=\"cl\"></div>");
            builder.CloseElement();

            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "admin-user");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "admin-name");
            builder.AddContent(62, fullName);
            builder.OpenElement(63, "span");
            builder.AddContent(64, "(");
            // A null request state renders empty parentheses after the name.
            builder.AddContent(65, frontRequestService.GetState()?.UserName);
            builder.AddContent(66, ")");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(67, "<a href=\"/auth/logout\" class=\"logout\">ODHLÁSIT</a>");
            builder.CloseElement();

            builder.AddMarkupContent(68, "<div class=\"seo-item\"></div>\r\n<div class=\"cl\"></div>");
            builder.CloseElement();
            builder.AddMarkupContent(69, "<div class=\"under-bar\"></div>");
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        using (withoutRender())
        {
            await base.OnInitializedAsync();
            fullName = (await authService.GetLoggedUserAsync())?.FullName ?? "";

            // Only services keyed "Form" are used, and from each one only the first sidebar item's
            // SubItems. For example, a service whose first item has sub-items x and y contributes
            // x and y. A service with no items, or whose first item has null SubItems, contributes
            // nothing.
            formItems = sideBarService.GetAllServices()
                .Where(it => it is IKeyService<string> && ((IKeyService<string>)it).CompareKey("Form") == 0)
                .Select(it => new { it, items = it.GetSidebarItems() })
                .Where(it => it.items.Any() && it.items.First().SubItems != null)
                .Select(it => it.items.First().SubItems).SelectMany(it => it).ToList();

            // The flag is the negation of isSysadmin, so sysadmins and other users can get
            // different page lists.
            pagesWithoutMenu = menuManager.GetPagesWithoutMenu(site, !isSysadmin).ToList();
        }

        // When nothing was persisted under the key, TryTakeFromJson leaves model at its default of
        // null, and showSettings then falls back to the live SEO data.
        PrerenderState.TryTakeFromJson<AdminMenuModel>(getPrerenderCacheKey(), out model);
        // InvokeAsync runs the render request on the renderer's synchronization context.
        await InvokeAsync(StateHasChanged);
    }

    protected override Task saveDataInPrerender(string key)
    {
        // The model is built only once; a model already restored is persisted as it is.
        if (model == null)
        {
            var seo = frontHtmlService.GetSeo();
            // Without live SEO data, a fresh FrontSeo is created for the current page, and SeoUUID
            // and Repository stay null.
            model = new AdminMenuModel() { FrontSeo = seo?.Clone() ?? FrontSeo.Create(null, page), SeoUUID = seo?.SeoContent?.UUID, Repository = seo?.SeoContent?.Repository };
            // When the SEO setter is a content item, its schema and UUID are kept, and its
            // repository fills in only when the SEO content gave none. For example, null from
            // SeoContent and r1 on the setter yields r1.
            if (seo?.SetterModel is ContentBase)
            {
                model.SetterSchema = ((ContentBase)seo.SetterModel).SchemaName;
                model.SetterUUID = ((ContentBase)seo.SetterModel).UUID;
                model.Repository = string.IsNullOrEmpty(model.Repository) ? ((ContentBase)seo.SetterModel).Repository : model.Repository;
            }
            // Clearing these references means the persisted JSON holds only plain fields and the
            // identifiers above, not the content or setter objects.
            model.FrontSeo.SeoContent = null;
            model.FrontSeo.SetterModel = null;

        }


        PrerenderState.PersistAsJson(key, model);
        return Task.CompletedTask;
    }

    protected override string getPrerenderCacheKey()
    {
        return "AdminMenu";
    }

    /// <summary>
    /// Opens an editable dialog on an empty new Page. On confirm, it fills in the site and type,
    /// creates the page and sends the browser to its URL.
    /// </summary>
    protected async Task addPage()
    {
        await modalService.EditableAsync<Page>("Nová stránka", null, new EditableContext(
            new Page(),
                    isNew: true), async (bool b, Page p) =>
                    {
                        if (b)
                        {
                            p.SiteName = site.FullName;
                            p.PageType = PageType.Web;
                            // p is replaced by the returned page, so the URL comes from the
                            // created page.
                            p = pageManager.CreateNewPage(p);
                            var url = p.GetPageUrl(site);
                            await jsRuntime.InvokeVoidAsync("blazorAdmin.redirectToUrl", true, url);
                        }
                        return true;
                    });
    }

    protected async Task editPage()
    {
        // Edits the current page object directly. On confirm, it saves the page and redirects to
        // the URL computed after saving.
        await modalService.EditableAsync<Page>("Editace stránky", null, new EditableContext(page), async (bool b, Page p) =>
        {
            if (b)
            {
                p.Save();
                var url = p.GetPageUrl(site);
                await jsRuntime.InvokeVoidAsync("blazorAdmin.redirectToUrl", true, url);
            }
            return true;
        });
    }

    protected Task showLicense()
    {
        var md = new ModalWindow()
        {
            Content = licenseBuilder =>
            {
                licenseBuilder.OpenComponent<ElvavexLicense>(0);
                licenseBuilder.CloseComponent();
            },
            ModalOptions = new ModalOptions() { WindowClass = "legal-window", Size = ModalDisplaySize.Large }
        };
        return modalService.ShowDialogAsync(md);
    }

    /// <summary>
    /// Picks the SEO object to edit from three sources in order: rebuilt from the persisted model,
    /// the live frontHtmlService SEO, or SEO content fetched or newly created for the page.
    /// </summary>
    protected async Task showSettings()
    {
        FrontSeo seo = model?.FrontSeo;
        if (seo != null && model != null)
        {
            // The object is rebuilt from the stored identifiers, then the saved field values are
            // copied onto it; the description is stripped of HTML, and a null description becomes
            // an empty string.
            seo = FrontSeo.Create(page, model.SetterSchema, model.SetterUUID, model.SeoUUID, model.Repository);
            if (model?.FrontSeo != null)
            {
                seo.HtmlTitle = model.FrontSeo.HtmlTitle;
                seo.HtmlDescription = StringHelper.RemoveHtml(model.FrontSeo.HtmlDescription ?? "");
                seo.Keywords = model.FrontSeo.Keywords;
                seo.Canonical = model.FrontSeo.Canonical;
            }
        }
        else
        {
            seo = frontHtmlService.GetSeo();
        }
        // Reached when neither the model nor frontHtmlService supplied SEO data.
        if (seo == null)
        {
            var seoContent = Seo.Get(page, frontRequestInfoService) ?? Seo.Create(page, frontRequestInfoService);
            seo = FrontSeo.Create(seoContent, page);
        }
        // Exceptions raised while the dialog is built or awaited are shown in an exception modal
        // instead of propagating.
        try
        {
            var ec = new EditableContext(seo, isNew: false, () => frontRequestInfoService);
            await modalService.EditableAsync<FrontSeo>("Nastavení stránky", "", ec, async (bool b, FrontSeo s) =>
               {
                   if (b)
                   {
                       Seo.Save(s);
                   }
                   // The page reloads after the dialog closes, whether or not the changes were
                   // saved.
                   await reloadPage();
                   return true;
               });
        }
        catch (Exception err)
        {
            await modalService.ShowExceptionAsync(err);
        }
    }
}
