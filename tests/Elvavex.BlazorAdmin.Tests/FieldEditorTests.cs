/*
 * Renders single field editors through EditableFieldBase under bUnit, taking each field from the
 * IEditable registered for the target's type, and checks that what the user picks is written back
 * into the target. The tests cover enum selects and flag checkboxes, HTML text, image upload,
 * several lookup kinds, multi-object lists, translations, the menu type editor and list order
 * items. The constructor gives FrontRequestInfoService an admin user before anything renders; a
 * test may change that same object afterwards. Tests that store menus or languages add a random
 * suffix to codes so the values they look for are their own.
 */
using AngleSharp.Dom;
using Bunit;
using Elvavex.BlazorAdmin.Components.Editable;
using Elvavex.BlazorAdmin.Models.Auth;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Elvavex.WebModules.Configs;
using Elvavex.WebModules.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.BlazorAdmin.Tests
{
    /// <summary>The field editors as the edit form finds them (EditableFieldBase, the editable service, [EditableControl]).</summary>
    public class FieldEditorTests : IDisposable
    {
        readonly AdminTestContext context = new();
        /// <summary>
        /// SubPagesAreOfferedOnlyToASystemAdmin changes IsSysAdmin on this same object after the
        /// constructor has handed it over.
        /// </summary>
        readonly FrontRequestInfo user = new() { UserName = "admin", IsAdmin = true };

        public FieldEditorTests() => context.Services.GetRequiredService<FrontRequestInfoService>().SetState(user);

        /// <summary>
        /// Asks the registered IEditable&lt;T&gt; for its fields and takes the first one with the
        /// name; First throws if the editable has no such field.
        /// </summary>
        EditableFieldInfo field<T>(object target, string name)
            => context.Services.GetRequiredService<IEditable<T>>().GetFields(new EditableContext(target, null, false)).First(it => it.Name == name);

        /// <summary>
        /// The editable comes from EditableService for the target, so the editor sees the same
        /// definitions the edit form would use.
        /// </summary>
        IRenderedComponent<EditableFieldBase> render(object target, EditableFieldInfo f)
            => context.Render<EditableFieldBase>(p => p.Add(x => x.Field, f)
                .Add(x => x.Editable, context.Services.GetRequiredService<EditableService>().GetEditable(target))
                .Add(x => x.EditableContext, new EditableContext(target)));

        /// <summary>
        /// Creates a menu on the "base" site and returns the stored result of Save; the title
        /// defaults to "Kontakt".
        /// </summary>
        static Menu storedMenu(string title = "Kontakt")
        {
            var menu = ContentBase.Create<Menu>();
            menu.SiteName = "base";
            menu.Title = title;
            return menu.Save();
        }

        /// <summary>
        /// Designer renders a select and RadioGroup renders radios; picking value 1 either way
        /// stores 1. The options object is changed in place on f, so a second render with Text
        /// shows the label of the stored value as text.
        /// </summary>
        [Theory]
        [InlineData(EnumSelectType.Designer)]
        [InlineData(EnumSelectType.RadioGroup)]
        public void EnumStoresTheChosenValue(EnumSelectType type)
        {
            var menu = new Menu();
            var f = field<Menu>(menu, nameof(Menu.Target));
            ((EnumItemsOptions)f.CustomEditParam).EnumSelectType = type;
            var cut = render(menu, f);
            if (type == EnumSelectType.Designer) cut.Find("select").Change("1"); else cut.FindAll("input[type=radio]")[1].Change(true);
            Assert.Equal(1, menu.Target);

            ((EnumItemsOptions)f.CustomEditParam).EnumSelectType = EnumSelectType.Text;
            Assert.Equal("V novém okně", render(menu, f).Find(".custom-edit-enum span").TextContent);
        }

        /// <summary>
        /// The value 5 holds bits 1 and 4, so the boxes for 1, 2 and 4 start checked, unchecked and
        /// checked. Checking 1 keeps 5, checking 2 gives 7, unchecking 4 leaves 1.
        /// </summary>
        [Theory]
        [InlineData(5, 1, true, 5)]
        [InlineData(5, 2, true, 7)]
        [InlineData(5, 4, false, 1)]
        public void EnumFlagsSetAndClearTheirBits(int value, int key, bool check, int expected)
        {
            var menu = new Menu { Target = value };
            var f = new EditableFieldInfo(nameof(Menu.Target)).WithEditor("Enum", new EnumItemsOptions
            {
                EnumSelectType = EnumSelectType.CheckBoxList,
                Items = { [1] = "A", [2] = "B", [4] = "C" },
            });
            var cut = render(menu, f);
            var boxes = cut.FindAll("input[type=checkbox]");
            Assert.Equal(new[] { true, false, true }, boxes.Select(it => it.HasAttribute("checked")));
            // Maps the key to its checkbox position: key 2 is box 1.
            boxes[Array.IndexOf(new[] { 1, 2, 4 }, key)].Change(check);
            Assert.Equal(expected, menu.Target);
        }

        [Fact]
        public void HtmlEditorLoadsTheStoredHtmlAndStoresEachChange()
        {
            var menu = new Menu { Description = "<p>Napište nám</p>" };
            var cut = render(menu, field<Menu>(menu, nameof(Menu.Description)));
            // Waits until the textarea holds the stored HTML, read from the value attribute or,
            // when that is absent, from the element text.
            cut.WaitForAssertion(() => Assert.Equal("<p>Napište nám</p>", cut.Find("textarea").GetAttribute("value") ?? cut.Find("textarea").TextContent));
            cut.Find("textarea").Input("<p>Pište</p>");
            Assert.Equal("<p>Pište</p>", menu.Description);
        }

        [Fact]
        public void ImageUploadStoresTheUrlAndAWrongFileKeepsIt()
        {
            var menu = new Menu();
            var cut = render(menu, field<Menu>(menu, nameof(Menu.Image)));
            // The uploaded name ends in .png; the stored URL lowercases it under the images
            // folder.
            cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 137, 80, 78, 71 }, "Logo.png"));
            // A numbered suffix before the extension is accepted as well as the plain name.
            cut.WaitForAssertion(() => Assert.Matches("^/media/images/logo(-\\d+)?\\.png$", menu.Image));
            Assert.True(File.Exists(Environment.Current.MapVirtualPath(menu.Image)));
            Assert.Equal(menu.Image, cut.Find(".image-path").TextContent);

            var stored = menu.Image;
            // A text file is sent to the image editor; the test waits for the uploading text to go
            // and then expects the URL unchanged and the editor still visible.
            cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("x", "notes.txt"));
            cut.WaitForAssertion(() => Assert.DoesNotContain("Nahrávám", cut.Markup));
            Assert.Equal(stored, menu.Image);
            Assert.DoesNotContain("display: none", cut.Find(".custom-edit-image > div > div").GetAttribute("style") ?? "");
        }

        /// <summary>
        /// With AllowNull false the editor replaces a null value with the first item "r1" as soon
        /// as it renders; with AllowNull true the null is kept. Picking "r2" is stored either way.
        /// </summary>
        [Theory]
        [InlineData(false, "r1")]
        [InlineData(true, null)]
        public void LookupTakesTheFirstItemOnlyWhenNullIsNotAllowed(bool allowNull, string expected)
        {
            var config = new FormPostedConfig { Repository = null };
            var cut = render(config, new EditableFieldInfo(nameof(FormPostedConfig.Repository))
                .WithLookupEditor(() => new StringLookupOptions(new[] { "r1", "r2" }) { AllowNull = allowNull }));
            Assert.Equal(expected, config.Repository);
            cut.Find("select").Change("r2");
            Assert.Equal("r2", config.Repository);
        }

        [Fact]
        public void LookupAutocompleteSearchesAndTheChosenTextIsShown()
        {
            var config = new FormPostedConfig();
            var cut = render(config, field<FormPostedConfig>(config, nameof(FormPostedConfig.ContentType)));
            cut.Find(".b-autocomplete input").Input("posted");
            // The suggestion is chosen by mousedown, not by click.
            cut.Find(".dropdown-item").MouseDown();
            Assert.Equal(typeof(FormPosted).FullName, config.ContentType);
            Assert.Equal(typeof(FormPosted).FullName, cut.Find(".b-autocomplete input").GetAttribute("value"));

            // The field is taken afresh and switched to the expandable autocomplete, which shows
            // the stored type name in its text.
            var f = field<FormPostedConfig>(config, nameof(FormPostedConfig.ContentType));
            ((LookupOptions)f.CustomEditParam).LookupType = LookupType.ExpandableAutocompleteLookup;
            Assert.Contains(typeof(FormPosted).FullName, render(config, f).Find(".custom-edit-lookup").TextContent);
        }

        /// <summary>
        /// Flags are stored as items between semicolons, with one at each end. Items match whole:
        /// with ";AB;" checking A appends it as ";AB;A;" rather than treating A as present, and
        /// unchecking A there leaves ";AB;". A null value with A checked becomes ";A;".
        /// </summary>
        [Theory]
        [InlineData(";A;", 1, true, ";A;B;")]
        [InlineData(";A;B;", 0, false, ";B;")]
        [InlineData(null, 0, true, ";A;")]
        [InlineData(";AB;", 0, true, ";AB;A;")]
        [InlineData(";AB;A;", 0, false, ";AB;")]
        public void LookupFlagsAreJoinedBySeparators(string value, int index, bool check, string expected)
        {
            var config = new FormPostedConfig { MenuTitle = value };
            var cut = render(config, new EditableFieldInfo(nameof(FormPostedConfig.MenuTitle))
                .WithLookupEditor(() => new StringLookupOptions(new[] { "A", "B", "AB" }) { LookupType = LookupType.FlagsLookup, AllowNull = true }));
            cut.FindAll("input[type=checkbox]")[index].Change(check);
            Assert.Equal(expected, config.MenuTitle);
        }

        [Fact]
        public void LookupFlagsFollowANewTarget()
        {
            var cut = render(new FormPostedConfig { MenuTitle = ";A;" }, new EditableFieldInfo(nameof(FormPostedConfig.MenuTitle))
                .WithLookupEditor(() => new StringLookupOptions(new[] { "A", "B" }) { LookupType = LookupType.FlagsLookup, AllowNull = true }));
            // Only the context changes; the boxes must show the new target's ";B;" and not keep
            // the first target's state.
            cut.Render(p => p.Add(x => x.EditableContext, new EditableContext(new FormPostedConfig { MenuTitle = ";B;" })));
            Assert.Equal(new[] { false, true }, cut.FindAll("input[type=checkbox]").Select(it => it.HasAttribute("checked")));
        }

        /// <summary>
        /// The last button of the editor adds a row, and its select appends "SystemAdmin" after
        /// "WebAdmin". The first row's button removes "WebAdmin".
        /// </summary>
        [Fact]
        public void MultiLookupAddsAndRemovesTheUserRoles()
        {
            var user = new UserModel { Roles = new[] { "WebAdmin" } };
            var cut = render(user, field<UserModel>(user, nameof(UserModel.Roles)));
            cut.FindAll(".custom-edit-multi-lookup > button").Last().Click();
            cut.FindAll("select").Last().Change("SystemAdmin");
            Assert.Equal(new[] { "WebAdmin", "SystemAdmin" }, user.Roles);
            cut.FindAll(".mb-1 button").First().Click();
            Assert.Equal(new[] { "SystemAdmin" }, user.Roles);
        }

        /// <summary>
        /// One case replaces the field's option with a MultiObjectEditorOptions&lt;Language&gt;
        /// object; the other keeps the option the field definition gives. Both must list the stored
        /// language and offer a new-language button.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MultiObjectTakesOptionsAsAnObjectOrAsJsonNamingTheirType(bool json)
        {
            var language = ContentBase.Create<Language>();
            // A random six-character code makes the row looked for unique to this test.
            language.Code = "x" + Guid.NewGuid().ToString("N")[..6];
            language.Save();
            var site = new Site("base");
            var f = field<Site>(site, "Languages");
            if (!json) f.CustomEditParam = new MultiObjectEditorOptions<Language>();
            var cut = render(site, f);
            cut.WaitForAssertion(() => Assert.Contains(language.Code, cut.Find(".custom-edit-multiobject tbody").TextContent));
            Assert.Contains("Nový jazyk", cut.Markup);
        }

        [Fact]
        public void TheMenuListShowsTheLinkOfEachItem()
        {
            // Each menu's link includes its UUID, so the texts looked for in the table belong to
            // these two menus only.
            var toUrl = storedMenu("Mapa");
            toUrl.Url = "https://mapy.example/" + toUrl.UUID;
            var toPage = storedMenu();
            toPage.Page = "base/kontakt-" + toPage.UUID;
            toUrl.Save(); toPage.Save();
            var site = new Site("base");
            var cut = render(site, field<Site>(site, "Menu"));
            cut.WaitForAssertion(() => Assert.Contains(toUrl.Url, cut.Find(".custom-edit-multiobject tbody").TextContent));
            Assert.Contains(toPage.Page, cut.Find(".custom-edit-multiobject tbody").TextContent);
        }

        /// <summary>
        /// A malformed string, an empty object and an object naming System.String as its type must
        /// each make rendering throw with the same message prefix.
        /// </summary>
        [Theory]
        [InlineData("{broken")]
        [InlineData("{}")]
        [InlineData("{\"$type\": \"System.String\"}")]
        public void MultiObjectRefusesABrokenOptionString(string options)
        {
            var site = new Site("base");
            var f = field<Site>(site, "Languages");
            f.CustomEditParam = options;
            var ex = Assert.ThrowsAny<Exception>(() => render(site, f));
            Assert.StartsWith("Invalid configuration for MultiObjectEditableService: ", ex.Message);
        }

        /// <summary>
        /// Renders the translation editor for the menu title; a change event goes to onChange when
        /// one is given.
        /// </summary>
        IRenderedComponent<Translation> translation(Menu menu, Action<Translation.TranslationChangeEventArgs> onChange = null)
            => context.Render<Translation>(p => p.Add(x => x.Field, field<Menu>(menu, nameof(Menu.Title)))
                .Add(x => x.Editable, context.Services.GetRequiredService<IEditable<Menu>>())
                .Add(x => x.EditableContext, new EditableContext(menu))
                .Add(x => x.OnTranslationChange, e => onChange?.Invoke(e)));

        /// <summary>
        /// Reads, through a new TranslationService, the stored title translation for the language
        /// with this code on the "base" site, or null when none is stored. First throws if no
        /// language has the code.
        /// </summary>
        static string storedTranslation(Menu menu, string code)
        {
            var service = new TranslationService();
            var lang = service.GetAllLanguages("base").First(it => it.Code == code);
            return service.GetTranslationsForProperty(menu.UUID, nameof(Menu.Title), "base").FirstOrDefault(it => it.LanguageUUID == lang.UUID)?.Value;
        }

        /// <summary>
        /// The row is the first .mt-2 element whose text contains the language code.
        /// </summary>
        IElement row(IRenderedComponent<Translation> cut, string code) => cut.FindAll(".mt-2").First(it => it.TextContent.Contains(code));

        /// <summary>
        /// A menu that is only created keeps the button disabled. For a stored menu, the row's
        /// input is disabled until its button copies the default "Kontakt" into a stored
        /// translation. A later change to "Contact" is saved unless the handler sets Cancel, which
        /// keeps "Kontakt".
        /// </summary>
        [Theory]
        [InlineData(false, "Contact")]
        [InlineData(true, "Kontakt")]
        public void TranslationCopiesTheDefaultTextAndSavesAChangeUnlessCancelled(bool cancel, string expected)
        {
            var code = "t" + Guid.NewGuid().ToString("N")[..6];
            var lang = ContentBase.Create<Language>();
            lang.Code = code;
            lang.Save();
            Assert.True(translation(ContentBase.Create<Menu>()).Find("button").HasAttribute("disabled"));

            var menu = storedMenu();
            var cut = translation(menu, e => e.Cancel = cancel);
            cut.Find("button").Click();
            Assert.True(row(cut, code).QuerySelector("input").HasAttribute("disabled"));
            row(cut, code).QuerySelector("button").Click();
            Assert.Equal("Kontakt", storedTranslation(menu, code));
            Assert.Equal("Kontakt", row(cut, code).QuerySelector("input").GetAttribute("value"));

            row(cut, code).QuerySelector("input").Change("Contact");
            Assert.Equal(expected, storedTranslation(menu, code));
        }

        IRenderedComponent<MenuTypeEditor> menuType(Menu menu)
            => context.Render<MenuTypeEditor>(p => p.Add(x => x.Field, field<Menu>(menu, nameof(Menu.Page)))
                .Add(x => x.Editable, context.Services.GetRequiredService<IEditable<Menu>>())
                .Add(x => x.EditableContext, new EditableContext(menu)));

        [Fact]
        public void MenuTypeLinksAPageOrAnAddressAndCreatesANewPage()
        {
            // The menu starts with a URL, so the first radio is checked. Choosing the third radio
            // and a title creates a page whose name is the title lowercased, without accents and
            // hyphenated: "O nás" becomes "o-nas".
            var menu = storedMenu();
            menu.Url = "https://example.org";
            var cut = menuType(menu);
            Assert.True(cut.FindAll("input[type=radio]")[0].HasAttribute("checked"));
            cut.FindAll("input[type=radio]")[2].Change(true);
            cut.Find("input.form-control").Input("O nás");
            cut.FindAll("button").First(it => it.TextContent == "Vytvořit a zavřít").Click();
            Assert.Equal("o-nas", menu.Page);
            Assert.NotNull(new Web.Models.Page(new Site("base"), "o-nas").AsActual(false));

            cut.FindAll("input[type=radio]")[0].Change(true);
            cut.Find("input.form-control").Input("https://example.org/o-nas");
            // Reloaded through a new Menu with the same UUID, so the assert reads what was stored:
            // the typed address, and Page cleared to null.
            var stored = new Menu { UUID = menu.UUID }.AsActual(false);
            Assert.Equal(("https://example.org/o-nas", null), (stored.Url, stored.Page));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SubPagesAreOfferedOnlyToASystemAdmin(bool sysAdmin)
        {
            // The sub-pages option must appear only when the user is a system admin.
            user.IsSysAdmin = sysAdmin;
            Assert.Equal(sysAdmin, menuType(storedMenu()).Markup.Contains("Podstránky"));
        }

        /// <summary>
        /// Its type argument gives the order editor a type to list properties from, so it offers a
        /// select; plain FormPostedConfig gets a text input.
        /// </summary>
        class ItemsConfig<T> : FormPostedConfig { }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ListOrderItemsAreAddedPickedOrTypedAndRemoved(bool fromItemType)
        {
            var config = fromItemType ? new ItemsConfig<FormPosted>() : new FormPostedConfig();
            var f = field<FormPostedConfig>(config, nameof(FormPostedConfig.Orders));
            var cut = render(config, f);
            // The click lands on the icon inside the editor's last button, which adds an order
            // item.
            cut.FindAll(".custom-edit-listOrderConfigItem > button i").Last().Click();
            if (fromItemType)
            {
                Assert.Contains("Email", cut.FindAll(".d-flex select")[0].TextContent);
                cut.FindAll(".d-flex select")[0].Change("Email");
            }
            else cut.Find(".d-flex input").Input("Email");
            // The last select sets the direction; "false" stores Ascending as false.
            cut.FindAll(".d-flex select").Last().Change("false");
            Assert.Equal(("Email", false), (config.Orders.Single().Property, config.Orders.Single().Ascending));

            // The item's own button removes it, leaving Orders empty.
            cut.Find(".d-flex button i").Click();
            Assert.Empty(config.Orders);
        }

        /// <summary>
        /// Releases the bUnit context and its services.
        /// </summary>
        public void Dispose() => context.Dispose();
    }
}
