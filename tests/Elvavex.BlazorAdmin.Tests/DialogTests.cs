/*
 * Drives the modal service through a rendered DevModal host under bUnit and checks each kind of
 * dialog it shows: confirms, toasts, input dialogs for text, dates and files, loading and progress
 * dialogs, and the editable form built from GadgetEditable. The constructor builds an
 * AdminTestContext whose services add LogCapture as a logger provider and GadgetEditable as the
 * editable for Gadget. Calls made on IModalService then appear in the markup of the host that
 * host() renders. The helpers edit and input open a dialog on such a host, and input also waits
 * for it to close. Dispose releases the context after each test.
 */
using System.Globalization;
using Bunit;
using Elvavex.BlazorAdmin.Components;
using Elvavex.BlazorAdmin.Components.Editable;
using Elvavex.Persistency;
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Elvavex.BlazorAdmin.Tests
{
    /// <summary>The dialogs of the modal service shown by DevModal, the editable dialog and its form.</summary>
    public class DialogTests : IDisposable
    {
        /// <summary>
        /// Gets every logger the context creates, because CreateLogger returns this same object.
        /// The exception test reads its Errors list to see whether a message reached Error level.
        /// </summary>
        readonly LogCapture log = new();
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own context and
        /// its own log capture.
        /// </summary>
        readonly AdminTestContext context;

        /// <summary>
        /// The LogCapture instance is registered itself, not a type, so the provider the logging
        /// system uses is the one the test reads. IEditable&lt;Gadget&gt; resolves to
        /// GadgetEditable, which is where the editable dialog takes the fields, actions and events
        /// for a Gadget.
        /// </summary>
        public DialogTests() => context = new(services => services.AddSingleton<ILoggerProvider>(log).AddTransient<IEditable<Gadget>, GadgetEditable>());

        /// <summary>
        /// Resolved from the context on each use. Dialogs it opens show in whatever DevModal the
        /// same context has rendered.
        /// </summary>
        IModalService modals => context.Services.GetRequiredService<IModalService>();

        /// <summary>
        /// Tests render this host before they look for or click dialog elements, since the modal
        /// service shows its dialogs inside it.
        /// </summary>
        IRenderedComponent<DevModal> host() => context.Render<DevModal>();

        /// <summary>
        /// Renders a host and opens the editable dialog for the gadget. The result callback gets a
        /// bool and the gadget; without one, a callback that answers true is used. Tests that pass
        /// their own record the bool to see whether the dialog ended by writing changes.
        /// </summary>
        async Task<IRenderedComponent<DevModal>> edit(Gadget gadget, Func<bool, Gadget, Task<bool>> result = null)
        {
            var dialogs = host();
            // InvokeAsync runs the call on the renderer's dispatcher, because opening a dialog
            // changes what the rendered host shows.
            await dialogs.InvokeAsync(() => modals.EditableAsync("Upravit věc", null, new EditableContext(gadget), result ?? ((w, g) => Task.FromResult(true))));
            return dialogs;
        }

        /// <summary>
        /// Opens an input dialog whose options callback sets the edit type and supplies the initial
        /// value, then lets act press keys or buttons. It waits until no .modal is left, so a
        /// dialog that never closes fails the test by timeout. It returns the button and value that
        /// the result callback received. Calls made one after another on the same host therefore
        /// each start with no dialog open.
        /// </summary>
        async Task<(ModalButtonType button, T value)> input<T>(IRenderedComponent<DevModal> dialogs, ModalEditType type, T initial, Action<IRenderedComponent<DevModal>> act)
        {
            (ModalButtonType, T) result = default;
            // The tuple is captured by the callback closure and stays default if the dialog closes
            // without calling it.
            await dialogs.InvokeAsync(() => modals.ShowInputAsync<T>("Zadání", "Hodnota", (b, v) => { result = (b, v); return Task.CompletedTask; },
                o => { o.EditType = type; return Task.FromResult(initial); }));
            act(dialogs);
            dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindAll(".modal")));
            return result;
        }

        /// <summary>
        /// The Test page is rendered apart from the host, yet its button's dialog appears in the
        /// host. The host and the page share one modal service through the context.
        /// </summary>
        [Fact]
        public void TheTestPageOpensTheInputDialogPrefilledWithXxx()
        {
            var dialogs = host();
            Assert.Contains("Home AAA", context.Render<Pages.Home>().Markup);
            context.Render<Pages.Test>().Find("button").Click();
            Assert.Equal("test", dialogs.Find(".modal-title .title").TextContent);
            Assert.Equal("xxx", dialogs.Find(".modal input").GetAttribute("value"));
        }

        /// <summary>
        /// The callback records each button and answers true only for Yes. Yes therefore closes the
        /// dialog (0 left), while No and the header close button are refused and leave it open (1
        /// left).
        /// </summary>
        [Theory]
        [InlineData("#yes", ModalButtonType.Yes, 0)]
        [InlineData("#no", ModalButtonType.No, 1)]
        [InlineData(".modal-header .close", ModalButtonType.Close, 1)]
        public async Task AConfirmHandsOverTheButtonPressedAndItsAnswerDecidesTheClose(string button, ModalButtonType expected, int left)
        {
            var dialogs = host();
            var pressed = new List<ModalButtonType>();
            await dialogs.InvokeAsync(() => modals.ShowConfirmAsync("Smazat", "Opravdu <b>smazat</b>?", b => { pressed.Add(b); return Task.FromResult(b == ModalButtonType.Yes); }));
            // The message is rendered as HTML, so the b tag in it becomes an element that the
            // selector finds.
            Assert.Equal("smazat", dialogs.Find(".modal-body b").TextContent);
            dialogs.Find(button).Click();
            Assert.Equal(new[] { expected }, pressed);
            Assert.Equal(left, dialogs.FindAll(".modal").Count);
        }

        /// <summary>
        /// Two toasts time out after 300 ms and one after 60 seconds. The second is held by a
        /// double-click, and the third is closed by its button, so only the held one remains.
        /// </summary>
        [Fact]
        public async Task AToastShowsItsLevelAndTimeAndGoesByButtonOrTimeoutUnlessHeldByADoubleClick()
        {
            var dialogs = host();
            await modals.ShowMessageAsync(MessageLevel.Warning, "Pozor", timeout: 300);
            await modals.ShowMessageAsync(MessageLevel.Success, "Hotovo", timeout: 300);
            await modals.ShowMessageAsync(MessageLevel.Error, "Chyba zápisu", timeout: 60000);
            // Headers follow the level; by this expectation the Success level shows the same
            // header as an information message.
            Assert.Equal(new[] { "Varování", "Info", "Chyba" }, dialogs.FindAll(".toast strong").Select(it => it.TextContent));
            Assert.Contains("toast-warning", dialogs.Find(".toast").ClassName);
            // The small element holds the time as two-digit hours, minutes and seconds.
            Assert.Matches(@"^\d\d:\d\d:\d\d$", dialogs.Find(".toast small").TextContent);

            // Index 1 is the Success toast; the double-click should keep it past its 300 ms
            // timeout.
            dialogs.FindAll(".toast strong")[1].DoubleClick();
            // Waits up to three seconds for the Warning toast to time out. That leaves the held
            // Success toast and the 60-second Error toast.
            dialogs.WaitForAssertion(() => Assert.Equal(2, dialogs.FindAll(".toast").Count), TimeSpan.FromSeconds(3));
            // Waits twice the 300 ms timeout, so the held toast would be gone by now if the hold
            // did not work.
            await Task.Delay(600);
            // With the Warning toast gone, index 1 is the Error toast, and its close button
            // removes it.
            dialogs.FindAll(".toast .close")[1].Click();
            Assert.Equal(new[] { "Hotovo" }, dialogs.FindAll(".toast-body").Select(it => it.TextContent));
        }

        /// <summary>
        /// A message and a notification from IExceptionNotificationService are raised while no
        /// DevModal exists. The host is expected to show both, in the order raised, as soon as it
        /// renders.
        /// </summary>
        [Fact]
        public async Task MessagesRaisedBeforeTheHostAttachesAreShownWhenItDoes()
        {
            await modals.ShowMessageAsync(MessageLevel.Information, "Čekající zpráva");
            context.Services.GetRequiredService<IExceptionNotificationService>().Notify(new Exception("Chyba na pozadí"));
            var dialogs = host();
            Assert.Equal(new[] { "Čekající zpráva", "Chyba na pozadí" }, dialogs.FindAll(".toast-body").Select(it => it.TextContent));
        }

        /// <summary>
        /// Both kinds of exception show the same error toast. Only the InvalidOperationException is
        /// expected in the log; a NoLogException is shown but not logged.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public async Task AnExceptionShowsAsAnErrorToastAndIsLoggedUnlessNoLog(bool noLog, bool logged)
        {
            var dialogs = host();
            await modals.ShowExceptionAsync(noLog ? new NoLogException("Špatné heslo") : new InvalidOperationException("Špatné heslo"));
            Assert.Equal("Chyba", dialogs.Find(".toast strong").TextContent);
            Assert.Equal("Špatné heslo", dialogs.Find(".toast-body").TextContent);
            // List.Contains compares whole strings, so the logged case holds only if a formatted
            // log message equals the exception message exactly.
            Assert.Equal(logged, log.Errors.Contains("Špatné heslo"));
        }

        /// <summary>
        /// Three dialogs run in turn on one host: untouched Ok returns the initial text, typing
        /// replaces it, and Cancel still hands over the initial value with the Cancel button.
        /// </summary>
        [Fact]
        public async Task TheInputDialogReturnsTheTypedTextOnOkAndTheInitialOneWhenUntouched()
        {
            var dialogs = host();
            Assert.Equal((ModalButtonType.Ok, "xxx"), await input(dialogs, ModalEditType.Input, "xxx", d => d.Find("#ok").Click()));
            Assert.Equal((ModalButtonType.Ok, "nová"), await input(dialogs, ModalEditType.Input, "xxx", d => { d.Find(".modal input").Input("nová"); d.Find("#ok").Click(); }));
            Assert.Equal((ModalButtonType.Cancel, "xxx"), await input(dialogs, ModalEditType.Input, "xxx", d => d.Find("#cancel").Click()));
        }

        /// <summary>
        /// On the password input Enter acts as Ok and Escape as Cancel, and both close the dialog.
        /// Any other key, such as "a", calls nothing, leaving pressed null and the dialog open.
        /// </summary>
        [Theory]
        [InlineData("Enter", ModalButtonType.Ok, 0)]
        [InlineData("Escape", ModalButtonType.Cancel, 0)]
        [InlineData("a", null, 1)]
        public async Task InTheInputDialogEnterActsAsOkAndEscAsCancel(string key, ModalButtonType? expected, int left)
        {
            var dialogs = host();
            ModalButtonType? pressed = null;
            // The options callback returns a null initial value, so the field starts empty before
            // text is typed.
            await dialogs.InvokeAsync(() => modals.ShowInputAsync<string>("Heslo", null, (b, v) => { pressed = b; return Task.CompletedTask; },
                o => { o.EditType = ModalEditType.Password; return Task.FromResult<string>(null); }));
            dialogs.Find("input[type=password]").Input("tajné");
            dialogs.Find("input[type=password]").KeyDown(new KeyboardEventArgs { Key = key });
            Assert.Equal(expected, pressed);
            Assert.Equal(left, dialogs.FindAll(".modal").Count);
        }

        /// <summary>
        /// A memo keeps its line breaks. A date-only value comes back as that day at midnight. A
        /// date-and-time string replaces the initial value given to the DateTime dialog.
        /// </summary>
        [Fact]
        public async Task MemoDateAndDateTimeInputsReturnTheirValues()
        {
            var dialogs = host();
            // The string initial value is empty here, so the returned text is exactly what was
            // typed.
            Assert.Equal("řádek 1\nřádek 2", (await input(dialogs, ModalEditType.MemoEdit, "", d => { d.Find("textarea").Input("řádek 1\nřádek 2"); d.Find("#ok").Click(); })).value);
            // T is spelled out as DateTime? so the null initial value has a type.
            Assert.Equal(new DateTime(2026, 12, 24), (await input<DateTime?>(dialogs, ModalEditType.DateOnly, null, d => { d.Find("input[type=date]").Change("2026-12-24"); d.Find("#ok").Click(); })).value);
            Assert.Equal(new DateTime(2026, 12, 24, 18, 30, 0), (await input<DateTime?>(dialogs, ModalEditType.DateTime, new DateTime(2026, 1, 1),
                d => { d.Find("input[type=datetime-local]").Change("2026-12-24T18:30:00"); d.Find("#ok").Click(); })).value);
        }

        [Fact]
        public async Task UploadsOfTheFileInputAndOfAFileFieldAreStored()
        {
            var dialogs = host();
            // No button is clicked: input only waits for the dialog to close, so the upload must
            // itself close it with Ok and hand over a FileInfo.
            var (button, file) = await input<FileInfo>(dialogs, ModalEditType.File, null,
                d => d.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("obsah", "poznámka.txt")));
            Assert.Equal(ModalButtonType.Ok, button);
            // The uploaded name is kept as given, including its accented letter, under the mapped
            // temporary folder.
            Assert.Equal(Elvavex.Environment.Current.MapVirtualPath("/tmp/poznámka.txt"), file.FullName);
            Assert.Equal("obsah", File.ReadAllText(file.FullName));

            var gadget = new Gadget();
            // The same gadget object is handed to the editable dialog, so the file field writes
            // its stored path straight into it.
            dialogs = await edit(gadget);
            dialogs.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("návod", "Návod.txt"));
            // The stored name is lowercased with its accent removed: "Návod.txt" becomes
            // "navod.txt" in the files folder.
            dialogs.WaitForAssertion(() => Assert.Equal("/media/files/navod.txt", gadget.Manual));
            // Manual holds a virtual path; MapVirtualPath turns it into the disk path so the
            // content can be read back.
            Assert.Equal("návod", File.ReadAllText(Elvavex.Environment.Current.MapVirtualPath(gadget.Manual)));
        }

        /// <summary>
        /// The init callback gets the options with the dialog title; pressing cancel passes Cancel
        /// to the second callback and closes the dialog. The list records that init ran before
        /// cancel.
        /// </summary>
        [Fact]
        public async Task TheLoadingDialogRunsItsInitAndReportsCancel()
        {
            var dialogs = host();
            var calls = new List<string>();
            await dialogs.InvokeAsync(() => modals.ShowLoadingAsync("Načítám", o => { calls.Add("init " + o.Title); return Task.CompletedTask; },
                b => { calls.Add("cancel " + b); return Task.CompletedTask; }));
            Assert.NotNull(dialogs.Find(".modal-loading .loading"));
            dialogs.Find("#cancel").Click();
            Assert.Equal(new[] { "init Načítám", "cancel Cancel" }, calls);
            Assert.Empty(dialogs.FindAll(".modal"));
        }

        [Fact]
        public async Task TheProgressDialogCountsLogsAndGetsOkWhenFinished()
        {
            var dialogs = host();
            IProgressControl progress = null;
            // The async lambda keeps the progress control the service returns. The following calls
            // on it are made outside the dispatcher.
            await dialogs.InvokeAsync(async () => progress = await modals.ShowProgressAsync("Mazání"));
            await progress.Init(4);
            await progress.SetProgress(2);
            await progress.IncrementMain();
            await progress.LogMessage("soubor a.txt", MessageLevel.Warning);
            // Init(4) sets the total, SetProgress(2) sets the count, and IncrementMain raises it
            // to 3, shown as "3 / 4".
            Assert.Equal("3 / 4", dialogs.Find(".progress-info").TextContent);
            Assert.Contains("soubor a.txt", dialogs.Find(".log .text-warning").TextContent);
            // Until Finish is called the dialog shows no footer buttons, so it cannot be closed.
            Assert.Empty(dialogs.FindAll(".modal-footer button"));

            await progress.Finish("Hotovo");
            // Finish is awaited outside InvokeAsync, and the host is rendered again before its log
            // is read.
            dialogs.Render();
            Assert.Contains("Hotovo", dialogs.Find(".log").TextContent);
            dialogs.Find("#ok").Click();
            Assert.Empty(dialogs.FindAll(".modal"));
        }

        /// <summary>
        /// Fields with WithGroup("Přístup") form a second tab; the others fall into the first one.
        /// The read-only Serial and the hidden Key produce no element at all. Later a confirm
        /// opened on top hides the form, and after it closes the tab chosen before is still active.
        /// </summary>
        [Fact]
        public async Task FieldsAreGroupedIntoTabsAndTheChosenTabIsKeptWhileAnotherDialogIsOnTop()
        {
            var dialogs = await edit(new Gadget { Serial = "S-1", Code = "C-1", Log = "řádek", Badge = "<b>nové</b>", Key = "k" });
            Assert.Equal(new[] { "Obecné", "Přístup" }, dialogs.FindAll(".nav-tabs .nav-link").Select(it => it.TextContent));
            Assert.Empty(dialogs.FindAll(".editable-field-Serial, .editable-field-Key"));
            // The display template fills {Code} from the property, so "C-1" shows as "#C-1" in a
            // read-only input.
            Assert.Equal("#C-1", dialogs.Find(".editable-field-Code input[readonly]").GetAttribute("value"));
            // A TextArea editor renders a read-only textarea, and an HtmlText editor renders its
            // value as markup.
            Assert.NotNull(dialogs.Find(".editable-field-Log textarea[readonly]"));
            Assert.Equal("nové", dialogs.Find(".editable-field-Badge .html-value b").TextContent);

            dialogs.FindAll(".nav-tabs .nav-link")[1].Click();
            await dialogs.InvokeAsync(() => modals.ShowConfirmAsync("Opravdu?", null, b => Task.FromResult(true)));
            // Only the top dialog is rendered: the editable form is absent while the confirm is
            // open.
            Assert.Empty(dialogs.FindAll(".editable-form"));
            dialogs.Find("#yes").Click();
            // The expected title is "Upravit Gadget", not the title that edit passed to
            // EditableAsync.
            Assert.Equal("Upravit Gadget", dialogs.Find(".modal-title .title").TextContent);
            Assert.Equal("Přístup", dialogs.Find(".nav-tabs .nav-link.active").TextContent);
            Assert.NotNull(dialogs.Find(".tab-pane.active .editable-field-Mail"));
        }

        /// <summary>
        /// Each row types into one editor and reads the property back. Price shows that "12,5" is
        /// taken as 12.5. Dates print in the invariant format, month first, and a checked checkbox
        /// reads as True.
        /// </summary>
        [Theory]
        [InlineData("Name", "input", "Lampa", "Lampa")]
        [InlineData("Secret", "input[type=password]", "tajné", "tajné")]
        [InlineData("Mail", "input[type=email]", "a@b.cz", "a@b.cz")]
        [InlineData("Web", "input[type=url]", "https://b.cz", "https://b.cz")]
        [InlineData("Note", "textarea", "a\nb", "a\nb")]
        [InlineData("Count", "input", "42", "42")]
        [InlineData("Limit", "input", "7", "7")]
        [InlineData("Price", "input", "12,5", "12.5")]
        [InlineData("Discount", "input", "0.25", "0.25")]
        [InlineData("Made", "input[type=date]", "2026-12-24", "12/24/2026 00:00:00")]
        [InlineData("Checked", "input[type=datetime-local]", "2026-12-24T18:30:00", "12/24/2026 18:30:00")]
        [InlineData("Active", "input[type=checkbox]", "true", "True")]
        [InlineData("Kind", "select", "L", "L")]
        [InlineData("Body", "textarea", "<p>Ahoj</p>", "<p>Ahoj</p>")]
        [InlineData("Color", "select", "blue", "blue")]
        public async Task EachEditorOfTheFormEditsItsValue(string field, string selector, string typed, string expected)
        {
            var gadget = new Gadget();
            var dialogs = await edit(gadget);
            var element = dialogs.Find($".editable-field-{field} {selector}");
            // bUnit throws when an element has no handler for the raised event, so the presence of
            // the oninput binding decides whether to fire input or change.
            if (element.HasAttribute("blazor:oninput")) element.Input(typed); else element.Change(typed);
            // The invariant culture makes the text stable: 12.5m prints as "12.5" and a nullable
            // bool true as "True".
            Assert.Equal(expected, Convert.ToString(typeof(Gadget).GetProperty(field).GetValue(gadget), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Name is required and the mail is invalid, so the first write is refused without calling
        /// the callback, and both messages show in field order. Once both are valid, the callback
        /// gets true and the dialog closes.
        /// </summary>
        [Fact]
        public async Task WriteChangesRunsTheValidationsAndIsBlockedByThem()
        {
            var written = new List<bool>();
            var dialogs = await edit(new Gadget { Mail = "špatný" }, (w, g) => { written.Add(w); return Task.FromResult(true); });
            dialogs.Find("#writechanges").Click();
            Assert.Empty(written);
            Assert.Equal(new[] { "Název musí být vyplněn.", "Zadaný e-mail není platný." }, dialogs.FindAll(".invalid-feedback").Select(it => it.TextContent));

            dialogs.Find(".editable-field-Name input").Input("Lampa");
            dialogs.Find(".editable-field-Mail input").Input("lampa@example.com");
            dialogs.Find("#writechanges").Click();
            Assert.Equal(new[] { true }, written);
            Assert.Empty(dialogs.FindAll(".modal"));
        }

        [Fact]
        public async Task WithAutosaveEachRealChangeIsSavedAndReported()
        {
            // Set before the dialog opens, so the form it builds saves on change.
            context.Services.GetRequiredService<EditableServiceOptions>().AutoSave = true;
            // A stored gadget (a new one is written once, by the create step), its colour chosen.
            var gadget = new Gadget { Name = "Lampa", Color = "red" }.Save();
            var dialogs = await edit(gadget);
            // With autosave the footer offers only the save button.
            Assert.Equal(new[] { "Uložit" }, dialogs.FindAll(".modal-footer > button").Select(it => it.TextContent));

            dialogs.Find(".editable-field-Name input").Input("Lampa");
            // Typing the name the gadget already has is not a change, so no SAVED event reaches
            // GadgetEditable and the counter stays 0.
            Assert.Equal(0, gadget.Saved);
            Assert.Empty(dialogs.FindAll(".info-box .message"));

            dialogs.Find(".editable-field-Name input").Input("Stolní lampa");
            Assert.Equal(1, gadget.Saved);
            Assert.Equal("Uloženo v pořádku.", dialogs.Find(".info-box .message").TextContent);
            // A new Gadget has the same fixed UUID as the stored one, so AsActual(false) loads the
            // record that autosave wrote.
            Assert.Equal("Stolní lampa", new Gadget().AsActual(false).Name);
        }

        /// <summary>
        /// The link action renders as an anchor to its URL. The doubling action asks its confirm
        /// first: No leaves Count at 3 and the form open. Yes doubles 3 to 6, closes the dialog and
        /// calls the result callback once with false.
        /// </summary>
        [Fact]
        public async Task ACustomActionAsksItsConfirmThenRunsAndMayCloseTheDialog()
        {
            var closedWith = new List<bool>();
            var gadget = new Gadget { Count = 3 };
            var dialogs = await edit(gadget, (w, g) => { closedWith.Add(w); return Task.FromResult(true); });
            Assert.Equal("/nahled", dialogs.Find(".dropdown-item a").GetAttribute("href"));
            // Looked up anew on each call, since the menu is chosen again after the confirm has
            // closed and the form shows once more.
            void chooseDouble() => dialogs.FindAll(".dropdown-item").Single(it => it.TextContent == "Zdvojit").Click();
            chooseDouble();
            Assert.Equal("Opravdu zdvojit?", dialogs.Find(".modal-body").TextContent);
            dialogs.Find("#no").Click();
            Assert.Equal(3, gadget.Count);
            Assert.NotNull(dialogs.Find(".editable-form"));

            chooseDouble();
            dialogs.Find("#yes").Click();
            Assert.Equal(6, gadget.Count);
            Assert.Equal(new[] { false }, closedWith);
            Assert.Empty(dialogs.FindAll(".modal"));
        }

        /// <summary>
        /// The Property expression picks the Price field and its class name, and a change writes 20
        /// into the target.
        /// </summary>
        [Fact]
        public void AnEditableFieldFindsItsFieldByProperty()
        {
            var gadget = new Gadget { Price = 12.5m };
            var field = context.Render<EditableField<Gadget>>(p => p.Add(it => it.Target, gadget).Add(it => it.Property, g => g.Price));
            Assert.Contains("editable-field-Price", field.Markup);
            field.Find("input").Change("20");
            Assert.Equal(20m, gadget.Price);

            var other = new Gadget { Price = 3m };
            // Only Target is passed again; the field keeps its Property, so the next change must
            // go to the other gadget and leave the first at 20.
            field.Render(p => p.Add(it => it.Target, other));
            field.Find("input").Change("4");
            Assert.Equal((20m, 4m), (gadget.Price, other.Price));
        }

        /// <summary>
        /// Releases the bUnit context and the services it built.
        /// </summary>
        public void Dispose() => context.Dispose();
    }

    /// <summary>A stored thing with a property for every kind of editor.</summary>
    public class Gadget : PersistableBase
    {
        /// <summary>
        /// Every new Gadget has the same fixed UUID, which lets the autosave test load the saved
        /// record through a fresh instance.
        /// </summary>
        public override string UUID { get; set; } = "gadget";
        public string Name { get; set; }
        public string Serial { get; set; }
        public string Secret { get; set; }
        public string Mail { get; set; }
        public string Web { get; set; }
        public string Note { get; set; }
        public int Count { get; set; }
        public int? Limit { get; set; }
        public decimal Price { get; set; }
        public decimal? Discount { get; set; }
        public DateTime? Made { get; set; }
        public DateTime? Checked { get; set; }
        public bool? Active { get; set; }
        public string Kind { get; set; }
        public string Body { get; set; }
        public string Manual { get; set; }
        public string Code { get; set; }
        public string Log { get; set; }
        public string Badge { get; set; }
        public string Key { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// Has no field in GadgetEditable, so the form never edits it; OnEventAsync raises it on
        /// each SAVED event.
        /// </summary>
        public int Saved { get; set; }
    }

    /// <summary>
    /// Supplies the fields, custom actions and event handling for Gadget dialogs; the DialogTests
    /// constructor registers it for IEditable&lt;Gadget&gt;.
    /// </summary>
    public class GadgetEditable : EditableBase<Gadget>
    {
        /// <summary>
        /// Validation messages follow this order, so Name's message comes before Mail's. Fields
        /// without WithGroup land in the first tab, and Saved is left out of the form.
        /// </summary>
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context) => new[]
        {
            Field(it => it.Name).WithTitle("Název").WithNotNull("Název musí být vyplněn."),
            Field(it => it.Serial).WithReadonly(),
            Field(it => it.Secret).WithEditor(EditFieldType.Password).WithGroup("Přístup"),
            Field(it => it.Mail).WithEditor(EditFieldType.Email).WithEmailValidation().WithGroup("Přístup"),
            Field(it => it.Web).WithEditor(EditFieldType.URL),
            Field(it => it.Note).WithEditor(EditFieldType.Memo),
            Field(it => it.Count), Field(it => it.Limit), Field(it => it.Price), Field(it => it.Discount), Field(it => it.Made),
            Field(it => it.Checked).WithEditor(EditFieldType.Date2),
            Field(it => it.Active),
            Field(it => it.Kind).WithSelectItems(t => new[] { new EditableSelectItem("Malý", "S"), new EditableSelectItem("Velký", "L") }),
            Field(it => it.Body).WithEditor(EditFieldType.Html),
            Field(it => it.Manual).WithEditor(EditFieldType.File),
            Field(it => it.Code).WithEditor(EditFieldType.None).WithDisplayTemplate("#{Code}"),
            Field(it => it.Log).WithEditor(EditFieldType.TextArea),
            Field(it => it.Badge).WithEditor(EditFieldType.HtmlText),
            Field(it => it.Key).WithEditor(EditFieldType.Hidden),
            Field(it => it.Color).WithLookupEditor(() => new StringLookupOptions(new[] { "red", "blue" })),
        };

        /// <summary>
        /// One link action and one action that runs only after its confirm. Setting ModalResult to
        /// Create is what makes the dialog close after the doubling.
        /// </summary>
        public override IEnumerable<IEditableAction> GetCustomActions(EditableContext context) => new IEditableAction[]
        {
            new EditableLinkAction("Náhled", "/nahled"),
            new EditableAction("Zdvojit", e => { ((Gadget)e.Target).Count *= 2; e.ModalResult = ModalButtonType.Create; return Task.CompletedTask; }, "Opravdu zdvojit?"),
        };

        /// <summary>
        /// Answers true to every event; only SAVED changes the gadget, by counting it.
        /// </summary>
        public override Task<bool> OnEventAsync(EditableEventType eventType, EditableContext context)
        {
            if (eventType == EditableEventType.SAVED) ((Gadget)context.Target).Saved++;
            return Task.FromResult(true);
        }
    }

    /// <summary>Keeps the error messages written to the log.</summary>
    public class LogCapture : ILoggerProvider, ILogger
    {
        /// <summary>
        /// Holds the formatted text of each entry logged at Error level or above.
        /// </summary>
        public readonly List<string> Errors = new();
        /// <summary>
        /// Returns itself, so loggers of every category write into the same Errors list.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => this;
        /// <summary>
        /// No scopes are kept; the logger ignores them.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) => null;
        /// <summary>
        /// Claims every level, so each call reaches Log, which filters by level itself.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (logLevel >= LogLevel.Error) Errors.Add(formatter(state, exception));
        }
        public void Dispose() { }
    }
}
