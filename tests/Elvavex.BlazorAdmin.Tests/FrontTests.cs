/*
 * Tests for the in-page editing components of the public front end, plus its real HTTP pages.
 * FrontTests render the admin bar, HTML blocks, page title, labels, dynamic page items and drop
 * targets with bUnit, all against a newly stored published page of site "base". A DevModal is
 * rendered once per test and catches the dialogs any component opens. Sign-in is set through
 * FrontRequestInfoService. Results are checked by reloading the stored page, block or label, and
 * by the recorded JS interop calls. FrontPageTests request pages from a running host created by
 * HostFactory, first as a visitor and then signed in.
 */
using System.Net;
using AngleSharp.Dom;
using Bunit;
using Elvavex.BlazorAdmin.Components;
using Elvavex.BlazorAdmin.Components.Front;
using Elvavex.BlazorAdmin.Services;
using Elvavex.BlazorAdmin.Services.DynamicPage;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Identity;

namespace Elvavex.BlazorAdmin.Tests
{
    /// <summary>The front components of the public page, signed in as an admin unless said otherwise.</summary>
    public class FrontTests : IDisposable
    {
        /// <summary>
        /// One context per test instance, disposed in Dispose.
        /// </summary>
        readonly AdminTestContext context = new();
        /// <summary>
        /// Every stored object in these tests belongs to the site named "base".
        /// </summary>
        readonly Site site = new("base");
        readonly Page page;
        /// <summary>
        /// Dialogs opened by any rendered component appear here, not in that component's own
        /// markup.
        /// </summary>
        readonly IRenderedComponent<DevModal> modal;

        public FrontTests()
        {
            // Marks the renderer as an interactive server one, so components that check
            // RendererInfo see an interactive render.
            context.Renderer.SetRendererInfo(new RendererInfo("Server", true));
            // The first ten hex digits of a new Guid give each test its own page name, so stored
            // pages of other tests do not clash with it.
            page = new Page(site, "p" + Guid.NewGuid().ToString("N")[..10]) { PageTitle = "Domů", IsPublished = true };
            page.Add();
            // By default a test runs as an admin who is also a system admin.
            signIn(true, true);
            modal = context.Render<DevModal>();
        }

        public void Dispose() => context.Dispose();

        /// <summary>
        /// Replaces the whole request state; PageName ties the components to this test's page, and
        /// a non-admin has no user name.
        /// </summary>
        void signIn(bool admin, bool sysAdmin) => context.Services.GetRequiredService<FrontRequestInfoService>().SetState(new FrontRequestInfo
        {
            PageName = page.Name, UserName = admin ? "admin" : null, IsAdmin = admin, IsSysAdmin = sysAdmin
        });

        /// <summary>
        /// Loads the saved version by name, so checks see what was stored rather than the in-memory
        /// page object.
        /// </summary>
        Page stored() => new Page(site, page.Name).AsActual(false);

        /// <summary>
        /// An element and its wrappers share the same trimmed text, and ancestors come first in
        /// document order, so Last clicks the innermost match.
        /// </summary>
        static void click<T>(IRenderedComponent<T> cut, string text) where T : IComponent
            => cut.FindAll("a, button, div, span").Last(it => it.TextContent.Trim() == text).Click();

        /// <summary>
        /// Finds the field by its wrapper class, e.g. fill("Title", "Nový") types into the input or
        /// textarea inside .editable-field-Title.
        /// </summary>
        void fill(string field, string value) => modal.Find($".editable-field-{field} input, .editable-field-{field} textarea").Input(value);

        void saveDialog() => modal.Find("#writechanges").Click();

        /// <summary>
        /// Clicks the first button in the dialog whose trimmed text matches, e.g. "Ano" or "Ne".
        /// </summary>
        void answer(string button) => modal.FindAll("button").First(it => it.TextContent.Trim() == button).Click();

        [Fact]
        public void TheAdminBarListsFormsAndPagesAndAddsAPage()
        {
            // A random module key keeps this form apart from stored forms of other runs.
            var form = new FormPostedConfig { SiteName = "base", ModuleKey = "f" + Guid.NewGuid().ToString("N")[..6], MenuTitle = "Poptávka" };
            form.Save();
            var bar = context.Render<DevAdminMenu>();
            Assert.Contains($"href=\"/admin/forms/base/{form.ModuleKey}\"", bar.Markup);
            Assert.Contains($"href=\"{page.GetPageUrl(site)}\"", bar.Markup);
            Assert.Contains("ODHLÁSIT", bar.Markup);
            // Removed once the links are checked, so the stored form does not outlive the test.
            form.Remove();

            click(bar, "Přidat novou stránku");
            var name = "n" + Guid.NewGuid().ToString("N")[..8];
            fill("Name", name);
            fill("PageTitle", "Nová");
            saveDialog();
            Assert.Equal("Nová", new Page(site, name).AsActual(false)?.PageTitle);
            // Saving the new page redirects to its address, passed as (true, "/" + name).
            Assert.Equal(new object[] { true, "/" + name }, context.JSInterop.VerifyInvoke("blazorAdmin.redirectToUrl").Arguments);
        }

        [Fact]
        public void SettingsSaveThePageSeo()
        {
            var bar = context.Render<DevAdminMenu>();
            bar.Find(".admin-menu-item.settings").Click();
            Assert.Contains("Nastavení stránky", modal.Markup);
            fill("HtmlTitle", "Titulek SEO");
            fill("Keywords", "a, b");
            saveDialog();
            // The SEO fields are stored for the page and read back through Seo.Get.
            var seo = Seo.Get(page, null);
            Assert.Equal(("Titulek SEO", "a, b"), (seo.HtmlTitle, seo.Keywords));
            context.JSInterop.VerifyInvoke("webTools.reloadPage");
        }

        [Fact]
        public void TheLogoOpensTheLicenceAndZavritClosesIt()
        {
            var bar = context.Render<DevAdminMenu>();
            bar.Find(".admin-logo").Click();
            Assert.Contains("REDAKČNÍ SYSTÉM PRO VLASTNÍ SPRÁVU OBSAHU", modal.Markup);
            // The licence text is gone from the dialog after the close link.
            modal.Find("a.zavrit").Click();
            Assert.DoesNotContain("REDAKČNÍ SYSTÉM", modal.Markup);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task TheSysMenuAndItsBlockAreOnlyForASystemAdmin(bool sysAdmin)
        {
            signIn(true, sysAdmin);
            var users = context.Services.GetRequiredService<UserManager<AccountUser>>();
            // The user is created only when missing, so repeated runs against the same store do
            // not try to add "jana" twice.
            if (await users.FindByNameAsync("jana") == null) await users.CreateAsync(new AccountUser { UserName = "jana", FullName = "Jana Nová" }, "jana123");
            context.Authorization.SetAuthorized("jana");
            var bar = context.Render<DevAdminMenu>();
            // The bar shows the signed-in user's full name, not the user name.
            Assert.Contains("Jana Nová", bar.Find(".admin-name").TextContent);
            // The system menu and the edit button of the bar's block depend on the system-admin
            // flag alone; admin stays true in both cases.
            Assert.Equal(sysAdmin, bar.Markup.Contains("SYS MENU"));
            Assert.Equal(sysAdmin, bar.FindAll(".admin-menu-htmlblock .dev-edit-btn").Any());
            if (!sysAdmin) return;
            click(bar, "Restart web");
            // Restarting stops the application, seen as a cancelled ApplicationStopping token.
            Assert.True(context.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.IsCancellationRequested);
        }

        [Fact]
        public void AnAdminEditsABlockInPlaceAndItIsStored()
        {
            var name = "b" + Guid.NewGuid().ToString("N")[..8];
            var cut = context.Render<DevHtmlBlock>(p => p.Add(it => it.Name, name));
            // A block with nothing stored is marked "empty".
            Assert.Contains("empty", cut.Find(".dev-htmlblock").ClassName);
            cut.Find(".dev-edit-btn").Click();
            cut.Find(".dev-html-editor").Change("<p>Text</p>");
            click(cut, "Uložit");
            Assert.Equal("<p>Text</p>", new HtmlBlock(site, name).AsActual(false).Body);
            // A new render of the same name shows the stored body.
            Assert.Contains("<p>Text</p>", context.Render<DevHtmlBlock>(p => p.Add(it => it.Name, name)).Markup);
        }

        /// <summary>
        /// One outer &lt;p&gt;, in any case, is removed; other markup stays as it is and null stays
        /// null, e.g. "&lt;P&gt;Home&lt;/P&gt;" is stored as "Home".
        /// </summary>
        [Theory]
        [InlineData("<p>Home</p>", "Home")]
        [InlineData("<P>Home</P>", "Home")]
        [InlineData("Home <b>1</b>", "Home <b>1</b>")]
        [InlineData(null, null)]
        public void ThePageTitleLosesOneWrappingParagraph(string text, string title)
        {
            var cut = context.Render<DevPageTitle>();
            cut.Find(".dev-edit-btn").Click();
            cut.Find(".dev-html-editor").Change(text);
            click(cut, "Uložit");
            Assert.Equal(title, stored().PageTitle);
        }

        /// <summary>
        /// AllowEdit, when set, decides alone: an admin with false cannot edit and a non-admin with
        /// true can; when null, editing depends on the admin flag.
        /// </summary>
        [Theory]
        [InlineData(true, true, null, true)]
        [InlineData(false, false, null, false)]
        [InlineData(true, false, false, false)]
        [InlineData(false, false, true, true)]
        public void EditingIsForAdminsUnlessAllowEditSaysOtherwise(bool admin, bool sysAdmin, bool? allowEdit, bool editable)
        {
            // Saved again in every case under the same fixed name, so each case starts with the
            // same body.
            new HtmlBlock(site, "rights") { Body = "Stálý text" }.Save();
            signIn(admin, sysAdmin);
            var cut = context.Render<DevHtmlBlock>(p => p.Add(it => it.Name, "rights").Add(it => it.AllowEdit, allowEdit));
            Assert.Contains("Stálý text", cut.Markup);
            Assert.Equal(editable, cut.FindAll(".dev-edit-btn").Any());
        }

        [Fact]
        public void ALabelShowsItsDefaultOrItsStoredTextWithTheParametersFilledIn()
        {
            var name = "l" + Guid.NewGuid().ToString("N")[..8];
            var front = context.Services.GetRequiredService<FrontHtmlService>();
            // With nothing stored, the label shows the default Value passed in.
            Assert.Contains("Výchozí", context.Render(front.CustomControl("Label", new { Name = name, Value = "Výchozí" })).Markup);
            new Label(site, null, name, "Dobrý den, {User}").Save();
            // {User} in the stored template is filled from the property of the same name in
            // FormatingParameters.
            var cut = context.Render<DevLabel>(p => p.Add(it => it.Name, name).Add(it => it.FormatingParameters, new { User = "Eva" }));
            Assert.Contains("Dobrý den, Eva", cut.Markup);

            // Reopened, it edits the stored template, so saving it unchanged keeps the parameter.
            cut.Find(".dev-edit-btn").Click();
            Assert.Equal("Dobrý den, {User}", cut.Find(".dev-html-editor").GetAttribute("value"));
            click(cut, "Uložit");
            Assert.Equal("Dobrý den, {User}", new Label(site, null, name, null).AsActual(false).Value);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void ALabelWithoutANameIsRefused(string name)
        {
            var front = context.Services.GetRequiredService<FrontHtmlService>();
            Assert.Equal("For label parameter Name must be defined.", Assert.Throws<Exception>(() => front.CustomControl("Label", new { Name = name })).Message);
            // Missing parameters are refused as well, here checked only by the exception type.
            Assert.Throws<Exception>(() => front.CustomControl("Label", null));
        }

        /// <summary>
        /// Gives the items Order 1..n in the given order, initialises each for the stored page,
        /// saves it, and renders the reloaded page's items with editing on.
        /// </summary>
        IRenderedComponent<Bunit.Rendering.ContainerFragment> renderItems(params string[] titles)
        {
            var items = context.Services.GetRequiredService<Web.Services.DynamicPage.PageItemFactory>();
            var actual = stored();
            for (int i = 0; i < titles.Length; i++)
            {
                var item = new DynamicPageItem { TypeName = HtmlBlockItemService.ServiceKey, Title = titles[i], Order = i + 1 };
                items.GetItemService(item.TypeName).Init(actual, item);
                actual.DynamicItems.Add(item);
            }
            actual.Save();
            return context.Render(items.RenderItems(stored(), true));
        }

        /// <summary>
        /// Sorted by Order, since the stored list order is not what these checks rely on.
        /// </summary>
        string[] storedTitles() => stored().DynamicItems.OrderBy(it => it.Order).Select(it => it.Title).ToArray();

        /// <summary>
        /// Two items have three plus icons: icon 0 adds before A, icon 1 adds before B, and icon 2
        /// adds at the end.
        /// </summary>
        [Theory]
        [InlineData(0, "Nový,A,B")]
        [InlineData(1, "A,Nový,B")]
        [InlineData(2, "A,B,Nový")]
        public void PlusAddsAnItemBeforeTheOneItWasAddedAtOrAtTheEnd(int plus, string order)
        {
            var cut = renderItems("A", "B");
            Assert.Contains("Domů", cut.Find("h1").TextContent);
            cut.FindAll(".add-line-icon")[plus].Click();
            Assert.Contains("Hlavní text stránky", modal.Markup);
            modal.Find(".editable-field-TypeName select").Change(HtmlBlockItemService.ServiceKey);
            fill("Title", "Nový");
            saveDialog();
            Assert.Equal(order.Split(','), storedTitles());
            // After adding, the page is reloaded through JS.
            context.JSInterop.VerifyInvoke("blazorAdmin.reloadPage");
        }

        [Fact]
        public void EditChangesAnItemAndMinusRemovesItAfterAYes()
        {
            var cut = renderItems("A", "B");
            cut.FindAll(".edit-btn")[0].Click();
            fill("Title", "A2");
            saveDialog();
            Assert.Equal(new[] { "A2", "B" }, storedTitles());

            cut.FindAll(".remove-line-icon")[1].Click();
            // "Ne" leaves both items stored; only "Ano" removes B.
            answer("Ne");
            Assert.Equal(2, stored().DynamicItems.Count);
            cut.FindAll(".remove-line-icon")[1].Click();
            answer("Ano");
            Assert.Equal(new[] { "A2" }, storedTitles());
        }

        [Fact]
        public void AnItemEditorWithoutAnItemOffersOnlyTheAdd()
        {
            var cut = context.Render<DevPageItemEditor>(p => p.Add(it => it.Page, page));
            Assert.NotNull(cut.Find(".add-line-icon"));
            // With no item to act on, edit and remove are not rendered.
            Assert.Empty(cut.FindAll(".edit-btn, .remove-line-icon"));
        }

        /// <summary>
        /// An empty name is replaced by the item's UUID, a given name is kept, and the page variant
        /// ignores the given name and uses "pageText-" plus the page's full name formatted as a
        /// class name.
        /// </summary>
        [Theory]
        [InlineData(HtmlBlockItemService.ServiceKey, "", null)]
        [InlineData(HtmlBlockItemService.ServiceKey, "moje", "moje")]
        [InlineData(PageHtmlBlockItemService.ServiceKey, "moje", "pageText-{page}")]
        public void AnHtmlBlockItemIsNamedByItselfOrByThePage(string type, string name, string expected)
        {
            var item = new DynamicPageItem { TypeName = type };
            item.Parameters.SetValue("Name", name);
            context.Services.GetRequiredService<Web.Services.DynamicPage.PageItemFactory>().GetItemService(type).Init(page, item);
            // A null expectation stands for the UUID that Init assigned to the item.
            expected = expected?.Replace("{page}", StringHelper.FormatAsClassname(page.FullName)) ?? item.UUID;
            Assert.Equal(expected, item.Parameters.GetValue<string>("Name"));
        }

        [Theory]
        [InlineData("item", "can-drop")]
        [InlineData("other", "no-drop")]
        public void ADropTargetMarksItselfForTheDraggedKeyAndGetsTheDrop(string key, string mark)
        {
            var drag = context.Services.GetRequiredService<IDragDropService>();
            (DropTarget target, string data) dropped = default;
            // Only the key "item" is accepted; OnDrop records the target and the drag data read
            // inside the handler.
            var cut = context.Render<DropTarget>(p => p.Add(it => it.AllowedKeys, new[] { "item" }).Add(it => it.DropData, "b")
                .Add(it => it.OnDrop, (t, e) => dropped = (t, drag.GetDragData<string>())));
            drag.StartDrag("a", key);
            cut.Find(".drop-area").TriggerEvent("ondragenter", new DragEventArgs());
            Assert.Contains(mark, cut.Find(".drop-area").ClassName);
            // An accepted key gives both "can-drop" and "drop-available"; "other" gives "no-drop"
            // without "drop-available".
            Assert.Equal(key == "item", cut.Find(".drop-area").ClassList.Contains("drop-available"));
            cut.Find(".drop-area").TriggerEvent("ondrop", new DragEventArgs());
            // The target's own DropData "b" and the dragged data "a" both reach the handler.
            Assert.Equal(("b", "a"), (dropped.target.DropData, dropped.data));
        }
    }

    /// <summary>The host's public page: the front components for a visitor and for an admin; the admin's own addresses stay its own.</summary>
    public class FrontPageTests : IClassFixture<HostFactory>
    {
        readonly HostFactory host;

        public FrontPageTests(HostFactory host) => this.host = host;

        [Fact]
        public async Task ThePageShowsItsTextToAVisitorAndTheEditorsToAnAdmin()
        {
            // The same browser is used for the login and the next request, so the admin view
            // afterwards shows that it keeps the sign-in between requests.
            var browser = host.CreateBrowser();
            var name = "w" + Guid.NewGuid().ToString("N")[..8];
            var page = new Page(new Site("base"), name) { PageTitle = "Veřejná" };
            host.Services.GetRequiredService<IPageManager>().CreateNewPage(page);
            // The block takes the page's name, and its body is the text the page shows.
            new HtmlBlock(new Site("base"), name) { Body = "<p>Obsah</p>" }.Save();

            // Decoded so that Czech letters and the tags compare as plain text.
            var html = WebUtility.HtmlDecode(await browser.GetStringAsync("/" + name));
            Assert.Contains("Veřejná", html);
            Assert.Contains("<p>Obsah</p>", html);
            Assert.DoesNotContain("admin-bar", html);
            Assert.DoesNotContain("dev-edit-btn", html);

            await browser.PostAsync("/post-login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "admin", ["password"] = "admin123" }));
            html = WebUtility.HtmlDecode(await browser.GetStringAsync("/" + name));
            // Once signed in, the same address shows the admin bar's settings and the editing
            // controls.
            Assert.Contains("NASTAVENÍ", html);
            Assert.Contains("add-line-icon", html);
            Assert.Contains("dev-edit-btn", html);
        }

        /// <summary>
        /// The admin addresses are answered by the admin app, and an unknown address gets a 404
        /// with the front's not-found text.
        /// </summary>
        [Theory]
        [InlineData("/sys", HttpStatusCode.OK, "Elvavex admin")]
        [InlineData("/systeminfo", HttpStatusCode.OK, "Elvavex admin")]
        [InlineData("/no-such-page", HttpStatusCode.NotFound, "Stránka nebyla nalezena")]
        public async Task OtherAddressesAreNotThePublicPage(string url, HttpStatusCode status, string text)
        {
            var response = await host.CreateBrowser().GetAsync(url);
            Assert.Equal(status, response.StatusCode);
            Assert.Contains(text, await response.Content.ReadAsStringAsync());
        }
    }
}
