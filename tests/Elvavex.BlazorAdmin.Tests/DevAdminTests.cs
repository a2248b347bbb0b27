/*
 * Drives the dev admin's components in a rendered test context and checks both their markup and
 * the managers and state stores behind them: the site and page trees, the site list, the sidebar,
 * the head menu and custom pages. Tests add the sites and pages they need. Where a test checks
 * dialogs, toasts or progress, it renders DevModal or DevProgress next to the component under
 * test. Tests act through node and menu, which find a tree entry by its title and click one of its
 * menu links. Results that come after asynchronous work are awaited with WaitForAssertion, and a
 * second class signs in and loads whole pages over HTTP from one shared host.
 */
using System.Net;
using AngleSharp.Dom;
using Bunit;
using Elvavex.BlazorAdmin.Areas.UserAdmin.Pages;
using Elvavex.BlazorAdmin.Components;
using Elvavex.BlazorAdmin.Pages;
using Elvavex.BlazorAdmin.Pages.Sites;
using Elvavex.BlazorAdmin.State;
using Elvavex.BlazorAdmin.State.Actions;
using Elvavex.Sites;
using Elvavex.SysAdmin.Models;
using Elvavex.Web;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.BlazorAdmin.Tests
{
    /// <summary>The dev admin's site and page trees, lists and layout, with the dialogs of DevModal.</summary>
    public class DevAdminTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so each test gets a fresh
        /// context, which Dispose releases at the end.
        /// </summary>
        readonly AdminTestContext context = new();

        /// <summary>
        /// GetRequiredService throws when the type is not registered, so a missing service fails
        /// the test at the call.
        /// </summary>
        T service<T>() => context.Services.GetRequiredService<T>();

        SiteManager sites => service<SiteManager>();

        /// <summary>
        /// The address is absolute, so the tests compare only its end.
        /// </summary>
        string location => service<NavigationManager>().Uri;

        /// <summary>The tree node (li) whose own link or label has the title.</summary>
        static IElement node<T>(IRenderedComponent<T> cut, string title) where T : IComponent
            => cut.FindAll("li.tree-node").Single(li => li.QuerySelector(".map-item [title]")?.GetAttribute("title") == title);

        /// <summary>
        /// Single throws when the node's first .map-item has no link, or has two links, with
        /// exactly that text, which fails the test at that point. Through node, the title must also
        /// match exactly one tree node.
        /// </summary>
        static void menu<T>(IRenderedComponent<T> cut, string title, string action) where T : IComponent
            => node(cut, title).QuerySelector(".map-item").QuerySelectorAll("a").Single(a => a.TextContent == action).Click();

        [Fact]
        public void TheSiteTreeNestsSubsitesTakesOneOfflineWithProgressAndSelectsIt()
        {
            sites.Add(new Site("t10-dvur"));
            sites.Add(new Site(new Site("t10-dvur"), "t10-sad"));
            var progress = service<IStateStore<ProgressState>>();
            // Records each progress change as its key and flag. The handler locks the list so that
            // changes raised from different threads don't interleave their adds.
            var seen = new List<(string, bool)>();
            progress.StateChanged += (state, key) => { lock (seen) seen.Add((key, state.IsProgress)); return Task.CompletedTask; };
            var bar = context.Render<DevProgress>();
            var cut = context.Render<Cluster>();

            // The direct children of the tree's root list hold only top-level sites. The subsite
            // must appear only inside its parent's .children.
            Assert.Contains(cut.FindAll("ul.site-tree > li > .map-item > a"), a => a.GetAttribute("title") == "t10-dvur");
            Assert.DoesNotContain(cut.FindAll("ul.site-tree > li > .map-item > a"), a => a.GetAttribute("title") == "t10-sad");
            Assert.NotNull(node(cut, "t10-dvur").QuerySelector(".children [title=t10-sad]"));

            menu(cut, "t10-sad", "Take offline");
            cut.WaitForAssertion(() => Assert.Contains("unpublished", node(cut, "t10-sad").QuerySelector(".map-item").ClassName));
            // Comparing the whole list shows exactly one start followed by one stop, with no extra
            // change.
            cut.WaitForAssertion(() => Assert.Equal(new[] { ("StartProgressAction", true), ("StopProgressAction", false) }, seen));
            Assert.False(sites.IsOnline(new Site("t10-sad")));
            // The progress dialog is closed once the action ends, and .show-last-progress opens it
            // again with the last action's title.
            bar.WaitForAssertion(() => Assert.Empty(bar.FindAll(".modal")));
            bar.Find(".show-last-progress").Click();
            Assert.Contains("Taking site offline...", bar.Find(".modal-title").TextContent);

            menu(cut, "t10-sad", "Take online");
            cut.WaitForAssertion(() => Assert.True(sites.IsOnline(new Site("t10-sad"))));
            // Two changes per action over two actions give 4.
            cut.WaitForAssertion(() => Assert.Equal(4, seen.Count));

            // Clicking the site's own title link stores it as the current site and leaves the
            // address at /adminapp/sitecluster with no site segment.
            node(cut, "t10-sad").QuerySelector("a[title=t10-sad]").Click();
            cut.WaitForAssertion(() => Assert.Equal("t10-sad", service<IStateStore<AppState>>().State.CurrentSite));
            Assert.EndsWith("/adminapp/sitecluster", location);
        }

        [Fact]
        public void ASubsiteIsCreatedAndEditedInTheDialogAndDeletedOnlyOnYes()
        {
            sites.Add(new Site("t10-koren"));
            var modal = context.Render<DevModal>();
            var cut = context.Render<Cluster>();

            menu(cut, "t10-koren", "Create a subsite");
            // WaitForElement waits until the dialog has rendered its field before typing into it.
            modal.WaitForElement(".editable-field-Name input").Input("t10-vetev");
            modal.Find("#writechanges").Click();
            cut.WaitForAssertion(() => Assert.NotNull(node(cut, "t10-koren").QuerySelector(".children [title=t10-vetev]")));
            Assert.Equal("t10-koren", sites.Get("t10-vetev").ParentName);

            menu(cut, "t10-vetev", "Edit");
            modal.WaitForElement(".editable-field-DisplayName input").Input("Větev");
            modal.Find("#writechanges").Click();
            cut.WaitForAssertion(() => Assert.Equal("Větev", sites.Get("t10-vetev")?.DisplayName));

            menu(cut, "t10-vetev", "Delete");
            // Answering no leaves the subsite in the manager. Only the second delete, answered
            // yes, removes it from both the tree and the manager.
            modal.WaitForElement("#no").Click();
            Assert.NotNull(sites.Get("t10-vetev"));
            menu(cut, "t10-vetev", "Delete");
            modal.WaitForElement("#yes").Click();
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[title=t10-vetev]")));
            Assert.Null(sites.Get("t10-vetev"));
        }

        [Fact]
        public void AnActionThatFailsShowsItsErrorAndStopsTheProgressOfTheSiteAndOfThePage()
        {
            sites.Add(new Site("t10-pole"));
            var site = new Site("t10-louka");
            sites.Add(site);
            service<IPageManager>().Add(new Page(site, "trava"));
            var progress = service<IStateStore<ProgressState>>();
            var modal = context.Render<DevModal>();
            var cluster = context.Render<Cluster>();
            var pages = context.Render<SiteCluster>(p => p.Add(it => it.SiteName, "t10-louka"));

            // Removed meanwhile, by another admin.
            sites.Remove(new Site("t10-pole"));
            // The tree was rendered before the removal and still lists t10-pole, so the action
            // runs for a site the manager no longer has. The error shows as a toast in DevModal,
            // and the progress must still stop.
            menu(cluster, "t10-pole", "Take offline");
            modal.WaitForAssertion(() => Assert.Contains("t10-pole' does not exist", modal.Find(".toast-body").TextContent));
            cluster.WaitForAssertion(() => Assert.False(progress.State.IsProgress));

            service<IPageManager>().Remove(new Page(site, "trava"));
            menu(pages, "trava", "Publish");
            // Last() reads the newest toast, because the toast of the first failure may still be
            // shown.
            modal.WaitForAssertion(() => Assert.Contains("does not exist", modal.FindAll(".toast-body").Last().TextContent));
            pages.WaitForAssertion(() => Assert.False(progress.State.IsProgress));
        }

        [Fact]
        public void WithAutosaveANewSubsiteIsCreatedOnceOnWrite()
        {
            // The option is changed before anything renders, so the dialog opened below reads it
            // as true.
            service<Elvavex.Web.Services.EditableServiceOptions>().AutoSave = true;
            sites.Add(new Site("t10-kmen"));
            var modal = context.Render<DevModal>();
            var cut = context.Render<Cluster>();

            menu(cut, "t10-kmen", "Create a subsite");
            // Three successive inputs. After the write, only the last name exists as a site, and
            // t10-p and t10-po never became sites.
            foreach (var name in new[] { "t10-p", "t10-po", "t10-pob" }) modal.WaitForElement(".editable-field-Name input").Input(name);
            modal.Find("#writechanges").Click();
            cut.WaitForAssertion(() => Assert.Equal("t10-kmen", sites.Get("t10-pob")?.ParentName));
            Assert.Null(sites.Get("t10-p"));
            Assert.Null(sites.Get("t10-po"));
        }

        [Fact]
        public void TheSiteListFiltersFromThreeLettersAndEditsFromTheFirstColumn()
        {
            sites.Add(new Site("t10-jablon"));
            var modal = context.Render<DevModal>();
            var cut = context.Render<DevEditablePage<Site>>();
            int all = cut.FindAll("tbody tr").Count;
            // At least two rows are needed so that a single-row result proves the filter took
            // effect.
            Assert.True(all >= 2);
            var search = () => cut.Find("input[placeholder='Search...']");

            search().Input("j");
            Assert.Equal(all, cut.FindAll("tbody tr").Count);
            // Upper-case JABLON matches t10-jablon, so the match ignores case. The one-letter
            // search before it and the two-letter search after it both show all rows.
            search().Input("JABLON");
            Assert.Single(cut.FindAll("tbody tr"));
            search().Input("ja");
            Assert.Equal(all, cut.FindAll("tbody tr").Count);

            // The first link of the row opens the edit dialog. The new display name must reach
            // both the table row and the manager.
            cut.FindAll("tbody tr").Single(tr => tr.TextContent.Contains("t10-jablon")).QuerySelector("a").Click();
            modal.WaitForElement(".editable-field-DisplayName input").Input("Jabloň");
            modal.Find("#writechanges").Click();
            cut.WaitForAssertion(() => Assert.Contains("Jabloň", cut.FindAll("tbody tr").Single(tr => tr.TextContent.Contains("t10-jablon")).TextContent));
            Assert.Equal("Jabloň", sites.Get("t10-jablon").DisplayName);
        }

        [Fact]
        public void ThePageTreeNestsSubpagesPublishesCreatesAndDeletes()
        {
            var pages = service<IPageManager>();
            var site = new Site("t10-zahrada");
            sites.Add(site);
            var home = new Page(site, "uvod");
            pages.Add(home);
            pages.Add(new Page(site, "o-nas", home));
            var modal = context.Render<DevModal>();
            var cut = context.Render<SiteCluster>(p => p.Add(it => it.SiteName, "t10-zahrada"));

            // Page titles sit on span elements, not on links as site titles do. Only uvod is at
            // the root, and o-nas is nested under it.
            Assert.Equal(new[] { "uvod" }, cut.FindAll("ul.site-tree > li > .map-item > span[title]").Select(it => it.TextContent));
            Assert.NotNull(node(cut, "uvod").QuerySelector(".children [title=o-nas]"));

            menu(cut, "o-nas", "Publish");
            cut.WaitForAssertion(() => Assert.DoesNotContain("unpublished", node(cut, "o-nas").QuerySelector(".map-item").ClassName));
            // Besides the row losing its unpublished class, the stored page must report
            // IsPublished.
            Assert.True(pages.Get(site, "o-nas").IsPublished);

            menu(cut, "uvod", "Create subpage");
            modal.WaitForElement(".editable-field-Name input").Input("kontakt");
            modal.Find("#writechanges").Click();
            cut.WaitForAssertion(() => Assert.NotNull(node(cut, "uvod").QuerySelector(".children [title=kontakt]")));
            // The new subpage keeps uvod as its parent in the manager, not only in the tree.
            Assert.Equal("uvod", pages.Get(site, "kontakt").ParentName);

            menu(cut, "kontakt", "Delete");
            modal.WaitForElement("#yes").Click();
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[title=kontakt]")));
            Assert.Null(pages.Get(site, "kontakt"));
        }

        [Fact]
        public void WithoutASiteThePagesGoToTheCluster()
        {
            // With no site name, the page list navigates away to the cluster.
            context.Render<SiteCluster>(p => p.Add(it => it.SiteName, null));
            Assert.EndsWith("/adminapp/cluster", location);
        }

        [Fact]
        public void ThePageListShowsTheSiteOfTheAddress()
        {
            var site = new Site("t10-sklep");
            sites.Add(site);
            service<IPageManager>().Add(new Page(site, "regal"));
            // The LIST display shows the site's pages as a table, and regal is the first row link.
            var cut = context.Render<SiteCluster>(p => p.Add(it => it.SiteName, "t10-sklep").Add(it => it.Display, "LIST"));
            Assert.Equal("regal", cut.Find("tbody tr a").TextContent);
        }

        [Theory]
        [InlineData(false, "System info", "Pages")]
        [InlineData(true, "Pages", "System info")]
        public void TheSidebarFollowsTheSelectedSite(bool selected, string shown, string hidden)
        {
            // The selected site is never added to the manager, so the sidebar follows only the
            // site held in AppState.
            if (selected) service<IStateStore<AppState>>().Dispatch(new SelectSiteAction(new Site("t10-les")));
            var cut = context.Render<DevSidebar>();

            Assert.Contains("Site cluster", cut.Markup);
            Assert.Contains(shown, cut.Markup);
            Assert.DoesNotContain(hidden, cut.Markup);
            // With a site selected, the pages link carries the site's name. Without one, the
            // system info link is shown instead.
            if (selected) Assert.NotNull(cut.Find("a[href='/adminapp/sitecluster/t10-les']"));
            else Assert.NotNull(cut.Find("a[href='/adminapp/systeminfo']"));
        }

        [Fact]
        public void TheHeadMenuShowsHomeAndTheHeadItemsOfTheState()
        {
            // The items are added straight into the state's lists before rendering, without a
            // dispatch. Each item is found by its item-key class.
            var items = service<IStateStore<AppState>>().State.HeadNavItems;
            items.Items.Add(new NavItem { Key = "tools", Title = "Nástroje", Items = { new NavItem { Key = "log", Title = "Log", PageUrl = "/adminapp/log" } } });
            items.RightItems.Add(new NavItem { Key = "help", Title = "Nápověda", PageUrl = "/adminapp/help" });
            var cut = context.Render<DevHeadMenu>();

            Assert.NotNull(cut.Find("a[href='/adminapp/']"));
            Assert.Contains("Nástroje", cut.Find(".item-key-tools").TextContent);
            Assert.Equal("Log", cut.Find("a.item-key-log[href='/adminapp/log']").TextContent);
            Assert.Contains("Nápověda", cut.Find("a.item-key-help[href='/adminapp/help']").TextContent);
            Assert.NotNull(cut.Find(".show-last-progress"));
        }

        [Fact]
        public void ACustomPageTakesItsHeadButtonsAlongAndAnUnknownKeyShowsNone()
        {
            // This test uses a context of its own, whose setup adds the sample page under the key
            // "sample". The using statement disposes that context.
            using var pages = new AdminTestContext(s => s.AddKeyedScoped<IAdminPageService, SampleAdminPageService>("sample"));
            var admin = pages.Services.GetRequiredService<IAdminService>();
            pages.Render<CustomPage>(p => p.Add(it => it.ImplementationKey, "sample"));
            // Rendering the page with a registered key has put its head buttons into the layout's
            // LayoutButtons.
            Assert.NotNull(admin.LayoutButtons?.Invoke());
            pages.Renderer.DisposeComponents();
            // Disposing the rendered components clears the buttons again.
            Assert.Null(admin.LayoutButtons);

            // Buttons set by hand are cleared by a page whose key finds no service, so no earlier
            // page's buttons stay in the layout.
            admin.LayoutButtons = () => b => b.AddContent(0, "Přidat");
            pages.Render<CustomPage>(p => p.Add(it => it.ImplementationKey, "nic"));
            Assert.Null(admin.LayoutButtons);
        }

        public void Dispose() => context.Dispose();
    }

    /// <summary>The pages as the host serves them to a signed-in system admin.</summary>
    public class DevAdminPagesTests : IClassFixture<HostFactory>
    {
        readonly HostFactory host;

        /// <summary>
        /// IClassFixture gives every case of the class the one HostFactory, so all cases share a
        /// single running host.
        /// </summary>
        public DevAdminPagesTests(HostFactory host) => this.host = host;

        /// <summary>
        /// In the sample page cases, "(0): &lt;" checks that nothing follows the colon before the
        /// closing tag. The address "a//b/" gives exactly the two parameters a and b, so its empty
        /// segments are not counted.
        /// </summary>
        [Theory]
        [InlineData("/adminapp/systeminfo", "Auth: admin")]
        [InlineData("/adminapp/cluster", "Site cluster")]
        [InlineData("/sys/debug/icons", "Delete (81)")]
        [InlineData("/admin/page/sample", "Parametry adresy (0): <")]
        [InlineData("/admin/page/sample/a//b/", "Parametry adresy (2): a, b")]
        [InlineData("/admin/sitepage/base/sample", "Ukázková stránka")]
        [InlineData("/admin/page/nic", "Cannot find registered IAdminPageService with key 'nic'")]
        [InlineData("/admin/editable-list/produkty", "EditableList produkty")]
        public async Task APageShowsWhatItIsFor(string url, string expected)
        {
            var browser = host.CreateBrowser();
            // The sign-in response is not checked. If sign-in fails, the page assertion below
            // fails instead.
            await browser.PostAsync("/post-login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "admin", ["password"] = "admin123" }));

            // The response is HTML-decoded, so any characters written as entities compare with the
            // expected texts as plain letters.
            Assert.Contains(expected, WebUtility.HtmlDecode(await browser.GetStringAsync(url)));
        }
    }
}
