/*
 * Tests for the file manager page, run with bUnit against real folders under Media in the test
 * data folder. Each test writes files with `file`, renders the page next to a DevModal host, and
 * clicks through tree nodes and file boxes found by their title text. It then checks both the disk
 * and the rendered titles. Dialogs, JS interop calls such as "open" and the picker's open, and the
 * remembered folder in IStateStore<FileManagerState> are read from the same AdminTestContext. Work
 * that runs behind a progress dialog is awaited with WaitForAssertion.
 */
using System.IO.Compression;
using AngleSharp.Dom;
using Bunit;
using Bunit.Rendering;
using Elvavex.BlazorAdmin.Components;
using Elvavex.BlazorAdmin.Components.Admin;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using UserPages = Elvavex.BlazorAdmin.Areas.UserAdmin.Pages;

namespace Elvavex.BlazorAdmin.Tests
{
    /// <summary>The file manager on the Media folder of the data folder, with the dialogs host beside it.</summary>
    public class FileManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own context, released
        /// in Dispose.
        /// </summary>
        readonly AdminTestContext context = new();
        /// <summary>
        /// Static, so the static helpers can build paths under Media without an instance.
        /// </summary>
        static readonly string media = Path.Combine(TestData.DataPath, "Media");
        // The progress dialog polls for its component every 100 ms.
        static readonly TimeSpan wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Runs before every test and also removes Media itself, so each test starts with no Media
        /// folder and only the files it writes; `file` recreates the folder on demand.
        /// </summary>
        public FileManagerTests()
        {
            // Other tests may have made the folder under another case ("/media/...").
            if (Directory.Exists(TestData.DataPath))
                foreach (var dir in Directory.GetDirectories(TestData.DataPath, "media", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }))
                    Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes text to a path relative to Media, e.g. file("Img/Sub/a.txt") creates
        /// Media/Img/Sub and writes "x" into a.txt.
        /// </summary>
        static string file(string path, string text = "x")
        {
            var full = Path.Combine(media, path);
            // Also creates Media itself, which the constructor may have deleted.
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
            return full;
        }

        /// <summary>
        /// DevModal is rendered first in the same fragment, so dialogs the page opens land in cut's
        /// markup and ".modal" selectors on cut find them.
        /// </summary>
        IRenderedComponent<ContainerFragment> render<TPage>() where TPage : IComponent => context.Render(b =>
        {
            b.OpenComponent<DevModal>(0);
            b.CloseComponent();
            b.OpenComponent<TPage>(1);
            b.CloseComponent();
        });

        /// <summary>
        /// Matches a node by its exact title; First throws when no node matches, so a missing
        /// folder fails the test at this call.
        /// </summary>
        static IElement node(IRenderedComponent<ContainerFragment> cut, string name)
            => cut.FindAll(".b-tree-view-node").First(it => it.QuerySelector(".title").TextContent == name);

        /// <summary>
        /// The null-conditional skips .file boxes that have no .title child instead of throwing.
        /// </summary>
        static IElement fileBox(IRenderedComponent<ContainerFragment> cut, string name)
            => cut.FindAll(".file").First(it => it.QuerySelector(".title")?.TextContent == name);

        /// <summary>
        /// Picks the first button or dropdown item in scope whose trimmed text matches, so the
        /// scope decides which of several same-named actions is clicked, e.g. "Nová složka" in the
        /// header or in a tree node.
        /// </summary>
        static void click(IElement scope, string text) => scope.QuerySelectorAll("button, .dropdown-item").First(it => it.TextContent.Trim() == text).Click();

        /// <summary>
        /// Expects exactly one open modal with a text field; it types the value and confirms with
        /// the OK button.
        /// </summary>
        static void input(IRenderedComponent<ContainerFragment> cut, string value)
        {
            cut.Find(".modal input.form-control").Input(value);
            cut.Find(".modal button#ok").Click();
        }

        /// <summary>
        /// Returns titles in document order; tests sort them with StringComparer.Ordinal only where
        /// order is not part of the check.
        /// </summary>
        static string[] titles(IRenderedComponent<ContainerFragment> cut, string selector) => cut.FindAll(selector + " .title").Select(it => it.TextContent).ToArray();

        [Fact]
        public void TheTreeShowsTheFoldersAndTheSelectedFolderItsFiles()
        {
            file("Img/Photo One.PNG");
            file("Img/doc.pdf");
            var cut = render<UserPages.FileManager>();

            // Before the root is expanded, only the root node is rendered.
            Assert.Equal(new[] { "Media" }, titles(cut, ".b-tree-view"));
            cut.Find(".b-tree-view-toggle").Click();
            node(cut, "Img").QuerySelector(".b-tree-view-node-content").Click();

            // Ordinal order puts upper case first: 'P' (0x50) is below 'd' (0x64), so "Photo
            // One.PNG" precedes "doc.pdf".
            Assert.Equal(new[] { "Photo One.PNG", "doc.pdf" }, titles(cut, ".col-10 .file").Order(StringComparer.Ordinal));
            // The address is the whole path lower-cased, although the file on disk keeps its mixed
            // case.
            Assert.Equal("/media/img/photo one.png", fileBox(cut, "Photo One.PNG").QuerySelector("img").GetAttribute("src"));
            // A PDF shows an icon instead of an img preview.
            Assert.NotNull(fileBox(cut, "doc.pdf").QuerySelector("i.fa-file-pdf"));
        }

        [Fact]
        public void NewFolderAndRenameGoThroughTheInputDialog()
        {
            file("a.txt");
            var cut = render<UserPages.FileManager>();

            // The header action creates the folder in the current folder, which is the root right
            // after rendering.
            click(cut.Find(".fm-header"), "Nová složka");
            input(cut, "Docs");
            Assert.True(Directory.Exists(Path.Combine(media, "Docs")));

            click(node(cut, "Media"), "Nová složka");
            input(cut, "Img");
            Assert.True(Directory.Exists(Path.Combine(media, "Img")));

            click(fileBox(cut, "a.txt"), "Přejmenovat");
            // The rename dialog starts with the current name filled in.
            Assert.Equal("a.txt", cut.Find(".modal input.form-control").GetAttribute("value"));
            input(cut, "b.txt");
            Assert.True(File.Exists(Path.Combine(media, "b.txt")));
            // Docs and Img exist but are not listed: the file pane shows files only.
            Assert.Equal(new[] { "b.txt" }, titles(cut, ".col-10 .file"));
        }

        [Fact]
        public void DeleteRemovesAFileOrAnEmptyFolderAfterTheConfirm()
        {
            file("Full/a.txt");
            Directory.CreateDirectory(Path.Combine(media, "Empty"));
            var cut = render<UserPages.FileManager>();
            cut.Find(".b-tree-view-toggle").Click();

            // A folder with content offers delete only as a disabled item.
            Assert.Contains("disabled", node(cut, "Full").QuerySelectorAll(".dropdown-item").First(it => it.TextContent == "Smazat").ClassName);
            click(node(cut, "Empty"), "Smazat");
            click(cut.Find(".modal"), "Ano");
            Assert.False(Directory.Exists(Path.Combine(media, "Empty")));
            // The tree drops the deleted folder without a new render.
            Assert.Equal(new[] { "Media", "Full" }, titles(cut, ".b-tree-view"));
        }

        [Theory]
        [InlineData("Smazat vybrané", new[] { "c.txt" })]
        [InlineData("Smazat vše", new string[0])]
        public void DeletingFilesTakesTheCheckedOnesOrAll(string button, string[] left)
        {
            file("a.txt"); file("b.txt"); file("c.txt");
            var cut = render<UserPages.FileManager>();
            fileBox(cut, "a.txt").QuerySelector("input[type=checkbox]").Change(true);
            fileBox(cut, "b.txt").QuerySelector("input[type=checkbox]").Change(true);

            click(cut.Find(".fm-header"), button);
            click(cut.Find(".modal"), "Ano");

            // The dialog closing, with no ".modal.d-block" left, marks the end of the delete run.
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal.d-block")), wait);
            // Checked on disk and in the listing; "Smazat vybrané" takes a.txt and b.txt, while
            // "Smazat vše" ignores the checks and takes all three.
            Assert.Equal(left, Directory.GetFiles(media).Select(Path.GetFileName).Order(StringComparer.Ordinal));
            Assert.Equal(left, titles(cut, ".col-10 .file"));
        }

        [Fact]
        public void DownloadOpensTheFileAndDownloadAllAZipOfTheFolder()
        {
            file("a.txt", "hello");
            file("Sub/b.txt");
            var cut = render<UserPages.FileManager>();

            click(fileBox(cut, "a.txt"), "Stáhnout");
            click(cut.Find(".fm-header"), "Stáhnout vše");
            click(cut.Find(".modal"), "Ano");

            // The order of calls is checked too: the single file opens first, then the zip written
            // under the tmp folder.
            cut.WaitForAssertion(() => Assert.Equal(new object[] { "/media/a.txt", "/tmp/download.zip" }, context.JSInterop.Invocations["open"].Select(it => it.Arguments[0])), wait);
            using var zip = ZipFile.OpenRead(Path.Combine(TestData.DataPath, "tmp", "download.zip"));
            // Entries are relative to the folder, with forward slashes and subfolders included;
            // "Sub/b.txt" sorts first because 'S' is below 'a'.
            Assert.Equal(new[] { "Sub/b.txt", "a.txt" }, zip.Entries.Select(it => it.FullName).Order(StringComparer.Ordinal));
        }

        [Fact]
        public void TheUploadButtonOpensThePickerAndTheChosenFilesAreSaved()
        {
            var cut = render<UserPages.FileManager>();
            // The picker's own click bubbles in a browser: nothing around it may open it again.
            Assert.DoesNotContain(cut.Find("input[type=file]").Ancestors<IElement>(), it => it.HasAttribute("blazor:onclick"));
            // Clicking the icon inside the upload button is enough; the picker is opened through
            // Blazorise's JS, and the input's id is passed as the last argument.
            cut.Find(".upload-btn i").Click();
            var opened = context.JSInterop.Invocations["window.blazorise.fileEdit.open"].Single();
            Assert.Equal(cut.Find("input[type=file]").Id, opened.Arguments.Last());

            cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("one", "a.txt"), InputFileContent.CreateFromText("two", "B.png"));

            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal.d-block")), wait);
            Assert.Equal(new[] { "B.png", "a.txt" }, titles(cut, ".col-10 .file").Order(StringComparer.Ordinal));
            // The upload keeps its name with its case and its content.
            Assert.Equal("two", File.ReadAllText(Path.Combine(media, "B.png")));
        }

        /// <summary>Names resolving outside Media are refused with the error shown; the file stays.</summary>
        [Theory]
        [InlineData("rename", "../x.txt")]
        [InlineData("rename", "../Media2/x.txt")]
        [InlineData("upload", "../x.txt")]
        public void ANameLeadingOutsideTheRootIsRefused(string how, string name)
        {
            file("a.txt");
            var cut = render<UserPages.FileManager>();
            // Both paths feed the same name: rename through the dialog, or upload as the file's
            // name.
            if (how == "rename")
            {
                click(fileBox(cut, "a.txt"), "Přejmenovat");
                input(cut, name);
            }
            else cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("x", name));

            // "../Media2/x.txt" is refused too, so a sibling whose name starts with "Media" still
            // counts as outside.
            cut.WaitForAssertion(() => Assert.Contains($"Cesta '{name}' leží mimo kořenovou složku.", cut.Markup), wait);
            // Nothing was moved or added inside Media.
            Assert.Equal(new[] { "a.txt" }, Directory.GetFiles(media).Select(Path.GetFileName));
            // Nothing was written into the data folder above Media either.
            Assert.False(File.Exists(Path.Combine(TestData.DataPath, "x.txt")));
        }

        [Fact]
        public async Task TheSelectedFolderIsRememberedWhenComingBack()
        {
            file("Img/Sub/a.txt");
            var cut = render<UserPages.FileManager>();
            // Expands the root, then Img, and selects Sub, Img and Sub again, so the last
            // selection is Sub.
            cut.Find(".b-tree-view-toggle").Click();
            node(cut, "Img").QuerySelector(".b-tree-view-toggle").Click();
            node(cut, "Sub").QuerySelector(".b-tree-view-node-content").Click();
            node(cut, "Img").QuerySelector(".b-tree-view-node-content").Click();
            node(cut, "Sub").QuerySelector(".b-tree-view-node-content").Click();

            // Collapsing works after several selections.
            node(cut, "Img").QuerySelector(".b-tree-view-toggle").Click();
            Assert.Equal(new[] { "Media", "Img" }, titles(cut, ".b-tree-view"));

            // Only the components are disposed; the state store comes from context.Services and
            // outlives them, so the next render reads the saved folder.
            await context.DisposeComponentsAsync();
            cut = render<UserPages.FileManager>();
            // Both the current folder and its files are restored from the saved state.
            Assert.Equal("Sub", cut.Find(".dir-current .title").TextContent);
            Assert.Equal(new[] { "a.txt" }, titles(cut, ".col-10 .file"));
        }

        /// <summary>A saved folder that no longer exists falls back to the root; the part that exists stays open.</summary>
        [Theory]
        [InlineData("Img/Sub", "Sub")]
        [InlineData("Img/Gone", "Media")]
        public void TheSavedFolderIsRestoredWhileItExists(string saved, string current)
        {
            file("Img/Sub/a.txt");
            // CurrentDir holds a full path on disk, set before the first render.
            context.Services.GetRequiredService<IStateStore<FileManagerState>>().State.CurrentDir = Path.Combine(media, saved);

            var cut = render<UserPages.FileManager>();

            Assert.Equal(current, cut.Find(".dir-current .title").TextContent);
            Assert.Contains("Img", titles(cut, ".b-tree-view"));
        }

        [Fact]
        public void ThePopupHandsTheChosenFileToThePage()
        {
            file("Img/Logo.png");
            // "field" appears twice in the query; the expected dictionary below keeps only its
            // first value, "image".
            context.Services.GetRequiredService<NavigationManager>().NavigateTo("/admin/popup-file-manager?field=image&field=other&editor=e1");
            var cut = render<UserPages.PopupFileManager>();
            cut.Find(".b-tree-view-toggle").Click();
            node(cut, "Img").QuerySelector(".b-tree-view-node-content").Click();

            // Choosing through "Vybrat" and by double click each make one callback call, hence two
            // calls in total.
            click(fileBox(cut, "Logo.png"), "Vybrat");
            fileBox(cut, "Logo.png").DoubleClick();

            var calls = context.JSInterop.Invocations["window.filePickerCallback"];
            Assert.Equal(2, calls.Count);
            Assert.All(calls, call =>
            {
                Assert.Equal("/media/img/logo.png", call.Arguments[0]);
                // The second argument is the file name without its extension and lower-cased:
                // "Logo.png" gives "logo".
                Assert.Equal("logo", call.Arguments[1]);
                Assert.Equal(new Dictionary<string, string> { ["field"] = "image", ["editor"] = "e1" }, (Dictionary<string, string>)call.Arguments[2]);
            });
        }

        [Fact]
        public void TheServiceRendersTheManagerAndTheMultiFileUpload()
        {
            var service = context.Services.GetRequiredService<IFileManagerService>();
            // RenderManager(null) yields a fragment that contains a FileManager component.
            Assert.NotNull(context.Render(service.RenderManager(null)).FindComponent<FileManager>());

            MultifileInitArgs args = null;
            // The callback must run during this render, otherwise args is still null when Open is
            // called.
            var cut = context.Render(service.RenderMultifileUpload(a => { args = a; return Task.CompletedTask; }));
            args.Open();
            // Open makes the same picker call as the page's upload button, with that input's id
            // last.
            Assert.Equal(cut.Find("input[type=file]").Id, context.JSInterop.Invocations["window.blazorise.fileEdit.open"].Single().Arguments.Last());
        }

        /// <summary>The lower-case address the manager writes loads the file from the host, whatever its case on disk.</summary>
        [Fact]
        public async Task TheImageAddressLoadsFromTheHost()
        {
            file("Img/Photo One.PNG", "png bytes");
            var cut = render<UserPages.FileManager>();
            cut.Find(".b-tree-view-toggle").Click();
            node(cut, "Img").QuerySelector(".b-tree-view-node-content").Click();
            // The src is used as rendered: relative, lower-case and with its space.
            var src = cut.Find(".col-10 img").GetAttribute("src");

            using var host = new HostFactory();
            Assert.Equal("png bytes", await host.CreateClient().GetStringAsync(src));
        }

        /// <summary>
        /// Disposes the context together with everything rendered in it.
        /// </summary>
        public void Dispose() => context.Dispose();
    }
}
