/*
 * Renders admin list pages with bUnit in an AdminTestContext and drives them as a user would.
 * Tests click row buttons, type into the shared DevModal, and wait for the list to refresh after
 * each change. The modal is rendered once in the constructor, because the list pages show their
 * editors and confirmations in it. Test data goes in through persistable models and files under
 * TestData.DataPath. Keys carry a random suffix so that a test can pick out its own rows among
 * those left by others. A second class checks the report preview endpoints over HTTP with a
 * signed-in host browser.
 */
using System.Net;
using Bunit;
using Elvavex.BlazorAdmin.Areas.SysAdmin.Pages.Site;
using Elvavex.BlazorAdmin.Areas.UserAdmin.Pages;
using Elvavex.BlazorAdmin.Components;
using Elvavex.BlazorAdmin.Components.Admin;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Messages = Elvavex.BlazorAdmin.Areas.SysAdmin.Pages.Debug.Messages;

namespace Elvavex.BlazorAdmin.Tests
{
    /// <summary>The persistable lists with their dialogs, as the program joins them.</summary>
    public class ListTests : IDisposable
    {
        /// <summary>
        /// A new context is created for each test instance and released in Dispose.
        /// </summary>
        readonly AdminTestContext context = new();
        readonly IRenderedComponent<DevModal> modal;

        /// <summary>
        /// The pages find this modal when they open dialogs, so it must be rendered before any
        /// page.
        /// </summary>
        public ListTests() => modal = context.Render<DevModal>();

        /// <summary>
        /// Appends the first eight hex digits of a fresh GUID. For example, a "mail" prefix yields
        /// "mail" followed by eight characters, which separates this test's rows from others in a
        /// shared store.
        /// </summary>
        static string unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

        /// <summary>
        /// Writes a file under the test data root. It creates the folder first because
        /// File.WriteAllText fails when the directory does not exist.
        /// </summary>
        static void dataFile(string path, string text)
        {
            var file = Path.Combine(TestData.DataPath, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        /// <summary>
        /// Fires the input event on the modal's field input, so the bound value is updated before
        /// #writechanges saves it.
        /// </summary>
        void type(string field, string value) => modal.Find($".editable-field-{field} input").Input(value);

        /// <summary>
        /// Each row's TextContent joins its cells without separators, which is why the tests match
        /// rows with Contains or StartsWith.
        /// </summary>
        static IEnumerable<string> rows<T>(IRenderedComponent<T> page) where T : IComponent
            => page.FindAll("tbody tr").Select(it => it.TextContent);

        [Fact]
        public void MailSettingsAreAddedPreviewedAndDeleted()
        {
            // The template uses both placeholder styles, a double-brace Subject and a Razor model
            // property, so the preview proves that both get filled in.
            dataFile("mails/order.html", "<h1>{{Subject}}</h1><p>@Model.RecipientAddresses</p>");
            var key = unique("mail");
            var page = context.Render<Mails>();
            // The add button does not come from the page. It comes from
            // IAdminService.LayoutButtons, which is rendered on its own here.
            context.Render(context.Services.GetRequiredService<IAdminService>().LayoutButtons()).Find("button").Click();
            type("UUID", key); type("Subject", "Nová objednávka"); type("RecipientAddresses", "a@example.com"); type("MailViewName", "order");
            modal.Find("#writechanges").Click();
            // Saving refreshes the list asynchronously, so the check is retried until the new row
            // shows up.
            page.WaitForAssertion(() => Assert.Contains(rows(page), it => it.Contains(key) && it.Contains("Nová objednávka")));
            // AsActual(false) on an instance that holds only the key and site reads back the
            // stored configuration.
            Assert.Equal("base", new MailConfig { UUID = key, SiteName = "base" }.AsActual(false).SiteName);

            page.FindAll("tbody tr").Single(it => it.TextContent.Contains(key)).QuerySelector("button[title='Náhled mailu']").Click();
            var src = page.Find("iframe").GetAttribute("src");
            // The iframe src is a data URI whose base64 payload follows the comma. The decoded
            // HTML has the subject's accented letters as numeric entities, while the address stays
            // plain.
            Assert.Equal("<h1>Nov&#225; objedn&#225;vka</h1><p>a@example.com</p>", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(src.Split(',')[1])));
            page.Find(".modal .close").Click();
            Assert.Empty(page.FindAll("iframe"));

            // Deleting asks for confirmation in the modal, and only #yes removes both the row and
            // the stored configuration.
            page.FindAll("tbody tr").Single(it => it.TextContent.Contains(key)).QuerySelector("button[title='Smazat nstavení mailu']").Click();
            modal.Find("#yes").Click();
            page.WaitForAssertion(() => Assert.DoesNotContain(rows(page), it => it.Contains(key)));
            Assert.Null(new MailConfig { UUID = key, SiteName = "base" }.AsActual(false));
        }

        [Fact]
        public void AMissingMailTemplateShowsItsError()
        {
            var key = unique("mail");
            // The configuration is saved directly, without the dialog. Its preview must put the
            // missing-template message into the modal and show no iframe.
            new MailConfig { UUID = key, SiteName = "base", MailViewName = "no-such-template" }.Save();
            var page = context.Render<Mails>();
            // The row lookup and the click are retried together until the list has loaded the
            // saved entry.
            page.WaitForAssertion(() => page.FindAll("tbody tr").Single(it => it.TextContent.Contains(key)).QuerySelector("button[title='Náhled mailu']").Click());
            modal.WaitForAssertion(() => Assert.Contains("Mail template 'no-such-template' was not found.", modal.Markup));
            Assert.Empty(page.FindAll("iframe"));
        }

        [Fact]
        public void AReportIsShownInTheDialogAndAloneAndLinksToTheHostPreviews()
        {
            // The CSV is separated by semicolons and starts with a header row. The preview's first
            // data row therefore has the header text's column values, with the second cell holding
            // the goods value.
            dataFile("reports/sales.csv", "Month;Goods\nleden;Čaj\n");
            var key = unique("report");
            new ReportConfig { UUID = key, SiteName = "base", Title = "Prodej", DataFile = "reports/sales.csv" }.Save();
            var page = context.Render<Reports>();
            page.WaitForAssertion(() => page.FindAll("tbody tr").Single(it => it.TextContent.Contains(key)).QuerySelector("button[title='Náhled sestavy']").Click());
            var table = page.Find(".report-preview-popup");
            Assert.Contains("<h3>Prodej</h3>", table.InnerHtml);
            Assert.Equal("Čaj", table.QuerySelector("tbody td:nth-child(2)").TextContent);
            var links = page.FindAll("tbody tr").Single(it => it.TextContent.Contains(key)).QuerySelectorAll("a[target]").Select(it => it.GetAttribute("href"));
            // Each report row carries two targeted links to the host: the HTML preview first, then
            // the PDF, both built from the site name and the key.
            Assert.Equal([$"/sysadmin/report/preview/base/{key}", $"/sysadmin/report/previewpdf/base/{key}"], links);

            var alone = context.Render<ReportPreview>(p => p.Add(it => it.SiteName, "base").Add(it => it.ReportUUID, key));
            Assert.Equal("leden", alone.Find(".report-preview tbody td").TextContent);
            // When the parameter changes to a key that has no configuration, the standalone
            // preview renders empty.
            alone.Render(p => p.Add(it => it.ReportUUID, unique("gone")));
            Assert.Empty(alone.Find(".report-preview").InnerHtml);
        }

        [Fact]
        public void MessagesAreNewestFirstWithTheirErrorAndStoredText()
        {
            dataFile("tmp/messages/kept.html", "<p>Stored text</p>");
            var (older, newer) = (unique("old") + "@example.com", unique("new") + "@example.com");
            // A message's Text holds the path of a stored file. The older message points at a file
            // written above, and the newer one at a file that does not exist.
            new Message { SiteName = "base", Recipients = older, Text = "/tmp/messages/kept.html", UtcCreationDate = new DateTime(2026, 1, 1) }.Save();
            new Message { SiteName = "base", Recipients = newer, Text = "/tmp/messages/gone.html", Error = "SMTP down", UtcCreationDate = new DateTime(2026, 2, 1) }.Save();
            var page = context.Render<Messages>();
            page.WaitForAssertion(() => Assert.Contains(rows(page), it => it.Contains(older)));
            var mine = rows(page).Where(it => it.Contains(older) || it.Contains(newer)).ToList();
            // Only this test's two rows are kept, and the newer message must come first.
            Assert.True(mine[0].Contains(newer) && mine[1].Contains(older));
            // The message list offers no layout buttons, so nothing can be added from it.
            Assert.Empty(context.Render(context.Services.GetRequiredService<IAdminService>().LayoutButtons()).FindAll("button"));

            string preview(string recipient)
            {
                var row = page.FindAll("tbody tr").Single(it => it.TextContent.Contains(recipient));
                row.QuerySelector("button[title='Náhled mailu']").Click();
                var src = page.Find("iframe").GetAttribute("src");
                page.Find(".modal .close").Click();
                // Strips the fixed data URI prefix before decoding the base64 payload.
                return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(src["data:text/html;base64,".Length..]));
            }
            Assert.Equal("<p>Stored text</p>", preview(older));
            Assert.Matches("^File .*gone.html not found.$", preview(newer));
            // Only a row whose message has an Error gets the popover, and its title holds the
            // error text.
            Assert.Empty(page.FindAll("tbody tr").Single(it => it.TextContent.Contains(older)).QuerySelectorAll("[data-toggle=popover]"));
            Assert.Equal("SMTP down", page.FindAll("tbody tr").Single(it => it.TextContent.Contains(newer)).QuerySelector("[data-toggle=popover]").GetAttribute("title"));
        }

        /// <summary>
        /// Seeds a form module with two entries one day apart, plus one entry under another module
        /// key that must stay out of the list. It returns once exactly two rows are shown.
        /// </summary>
        IRenderedComponent<Forms> formEntries(out string module)
        {
            module = unique("form");
            new FormPostedConfig { SiteName = "base", ModuleKey = module, MenuTitle = "Kontaktní formulář" }.Save();
            var date = new DateTime(2026, 3, 1, 10, 30, 0, DateTimeKind.Utc);
            new FormPosted { UUID = unique("e"), ModuleKey = module, Name = "Jana", Email = "jana@example.com", Text = "Mám dotaz", UtcCreationDate = date }.Save();
            new FormPosted { UUID = unique("e"), ModuleKey = module, Name = "Petr", Email = "petr@example.com", Text = "Cena?", UtcCreationDate = date.AddDays(1) }.Save();
            new FormPosted { UUID = unique("e"), ModuleKey = "other" + module, Name = "Cizí", UtcCreationDate = date }.Save();
            // C# does not let a lambda capture an out parameter, so the key is copied first.
            var m = module;
            var page = context.Render<Forms>(p => p.Add(it => it.ModuleKey, m));
            page.WaitForAssertion(() => Assert.Equal(2, rows(page).Count()));
            return page;
        }

        [Fact]
        public void PostedFormEntriesOfTheModuleAreListedAndEdited()
        {
            var page = formEntries(out _);
            Assert.Equal("Kontaktní formulář", page.Find("h3").TextContent);
            // The date column is marked as sorted descending by default.
            Assert.Equal(["Datum ▼", "Jméno", "E-mail", "Text"], page.FindAll("th").Select(it => it.TextContent));
            // The later entry comes first. Its date is shown in local time as day, month, year and
            // time, followed directly by the name because the cells are joined.
            Assert.StartsWith(new DateTime(2026, 3, 2, 10, 30, 0, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM yyyy HH:mm") + "Petr", rows(page).First());

            // Under the descending date order, the last link opens the older entry.
            page.FindAll("tbody a").Last().Click();
            type("Name", "Jana Nová");
            modal.Find("#writechanges").Click();
            page.WaitForAssertion(() => Assert.Contains("Jana Nová", rows(page).Last()));
        }

        [Theory]
        [InlineData("PETR", "Petr")]
        [InlineData("dotaz", "Jana")]
        [InlineData("nikdo", null)]
        public void TheSearchFiltersTheEntriesByTheirFilterableColumns(string search, string found)
        {
            var page = formEntries(out _);
            page.Find("input[name=search]").Change(search);
            page.Find(".search-box button").Click();
            // Matching ignores case and also looks in the Text column. When nothing matches, the
            // list shows one row with the empty-list message.
            page.WaitForAssertion(() => Assert.Contains(found ?? "Žádné záznamy", Assert.Single(rows(page))));
        }

        [Fact]
        public void ColumnTitlesComeFromTheGivenTitleTheEditableOrThePropertyName()
        {
            // The first column takes its explicit title and the second takes its title from
            // Message's editable definition. MailConfig has neither, so the property name is used.
            var page = context.Render<PersistableListPage<Message>>(p => p.Add(it => it.Columns, (RenderFragment<IPersistableListPage>)(list => b =>
            {
                b.AddContent(0, list.LinkColumn<Message>(it => it.Subject, "Vlastní"));
                b.AddContent(1, list.Column<Message>(it => it.Recipients));
                b.AddContent(2, list.Column<Message>(it => it.MailConfig));
            })));
            Assert.Equal(["Vlastní", "Příjemci", "MailConfig"], page.FindAll("th").Select(it => it.TextContent));
        }

        [Fact]
        public void AListFieldShownAsTextIsALinkThatOpensItsItem()
        {
            var site = unique("site");
            new Elvavex.Sites.Site(site).Save();
            new Message { SiteName = site, Recipients = "jana@example.com" }.Save();
            // The editable shows Recipients as a grid String field, which the list renders as a
            // link that opens the item in the modal.
            var page = context.Render<PersistableListPage<Message>>(p => p
                .Add(it => it.SiteName, site)
                .Add(it => it.Editable, new RecipientsAsText())
                .Add(it => it.Columns, (RenderFragment<IPersistableListPage>)(list => list.EditableListFields())));
            page.WaitForAssertion(() => Assert.Equal("jana@example.com", page.Find("tbody td a").TextContent));
            page.Find("tbody td a").Click();
            Assert.Equal("jana@example.com", modal.Find(".editable-field-Recipients input").GetAttribute("value"));
        }

        class RecipientsAsText : EditableBase<Message>
        {
            public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
            {
                var recipients = Field(it => it.Recipients).WithTitle("Komu");
                recipients.GridFieldType = GridFieldType.String;
                yield return recipients;
            }
        }

        [Fact]
        public void PersistablesAreSortedAndPaged()
        {
            var site = unique("site");
            new Elvavex.Sites.Site(site).Save();
            // Recipients b, c and a are sorted descending with two rows per page. The first page
            // therefore shows c and b, and the second shows a. Clicking the header switches to
            // ascending and shows a and b, so the list is back on its first page.
            foreach (var (who, day) in new[] { ("b", 3), ("c", 1), ("a", 2) })
                new Message { SiteName = site, Recipients = who, UtcCreationDate = new DateTime(2026, 1, day) }.Save();
            var page = context.Render<PersistableListPage<Message>>(p => p
                .Add(it => it.SiteName, site)
                .Add(it => it.PageAdminOptions, new PageAdminOptions<Message> { PageSize = 2 })
                .Add(it => it.Columns, (RenderFragment<IPersistableListPage>)(list => list.Column<Message>(it => it.Recipients, "Komu", null, System.ComponentModel.ListSortDirection.Descending))));
            page.WaitForAssertion(() => Assert.Equal(["c", "b"], rows(page)));
            page.FindAll(".page-link")[1].Click();
            page.WaitForAssertion(() => Assert.Equal(["a"], rows(page)));
            page.Find("th").Click();
            page.WaitForAssertion(() => Assert.Equal(["a", "b"], rows(page)));
        }

        [Theory]
        [InlineData("#yes", false)]
        [InlineData("#no", true)]
        public void AReportIsDeletedOnlyOnYes(string answer, bool kept)
        {
            var key = unique("report");
            new ReportConfig { UUID = key, SiteName = "base" }.Save();
            var page = context.Render<Reports>();
            page.WaitForAssertion(() => page.FindAll("tbody tr").Single(it => it.TextContent.Contains(key)).QuerySelector("button[title='Smazat nstavení sestavy']").Click());
            Assert.Contains("Opravdu chcete smazat záznam?", modal.Markup);
            modal.Find(answer).Click();
            page.WaitForAssertion(() => Assert.Equal(kept, rows(page).Any(it => it.Contains(key))));
            Assert.Equal(kept, new ReportConfig { UUID = key, SiteName = "base" }.AsActual(false) != null);
        }

        public void Dispose() => context.Dispose();
    }

    /// <summary>The host's report previews, as HTML and as a PDF, for a system admin only.</summary>
    public class ReportPreviewHostTests : IClassFixture<HostFactory>
    {
        readonly HostFactory host;

        public ReportPreviewHostTests(HostFactory host) => this.host = host;

        [Fact]
        public async Task TheHostPreviewsAReportAsHtmlAndPdf()
        {
            var browser = host.CreateBrowser();
            // An anonymous request is redirected instead of getting the preview.
            Assert.Equal(HttpStatusCode.Redirect, (await browser.GetAsync("/sysadmin/report/preview/base/x")).StatusCode);
            await browser.PostAsync("/post-login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "admin", ["password"] = "admin123", ["redirect"] = "/admin" }));
            var path = Path.Combine(TestData.DataPath, "reports/points.json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "[{\"Name\":\"Jana\",\"Points\":15}]");
            new ReportConfig { UUID = "points", SiteName = "base", Title = "Body", DataFile = "reports/points.json" }.Save();
            // The data file of this configuration is never written, so its PDF preview must report
            // not found.
            new ReportConfig { UUID = "nodata", SiteName = "base", DataFile = "reports/none.json" }.Save();

            var html = await browser.GetStringAsync("/sysadmin/report/preview/base/points");
            Assert.Contains("<h3>Body</h3>", html);
            Assert.Contains("<td>Jana</td><td>15</td>", html);
            var pdf = await browser.GetAsync("/sysadmin/report/previewpdf/base/points");
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(await pdf.Content.ReadAsByteArrayAsync()))
                Assert.Equal(["Body", "Name", "Points", "Jana", "15"], doc.GetPage(1).GetWords().Select(it => it.Text));

            foreach (var missing in new[] { "preview/base/nosuch", "previewpdf/base/nodata" })
                Assert.Equal(HttpStatusCode.NotFound, (await browser.GetAsync("/sysadmin/report/" + missing)).StatusCode);
        }
    }
}
