// Stand-in for the framework: the editables of the framework's own types (sites, pages, page items, mails, reports, messages, posted forms and their settings, menus, languages, SEO).
using System.Collections.Concurrent;
using Elvavex.Common;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.WebModules.Models;
using Elvavex.WebModules.Configs;
using Elvavex.Web.Components.Editable;

namespace Elvavex.Web.Services.Editable
{
    /// <summary>A site: its name (given once, unique), display name, repository and whether it is online.</summary>
    public class SiteEditable : EditableBase<Site>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            if (context?.ForCreate == true)
                yield return this.Field(it => it.Name).WithTitle("Název")
                    .WithNotNull("Název webu musí být vyplněn.")
                    .WithValidation((f, v, t) => string.IsNullOrEmpty(v as string) || new Site((string)v).AsActual(false) == null, "Web s tímto názvem již existuje.");
            else
                yield return this.Field(it => it.Name).WithTitle("Název").WithEditor(EditFieldType.ReadOnly);
            yield return this.Field(it => it.DisplayName).WithTitle("Zobrazovaný název");
            yield return this.Field(it => it.Repository).WithTitle("Repozitář");
            yield return this.Field(it => it.IsOnline).WithTitle("Online");
            if (context?.Target is not Site site || context.ForCreate) yield break;
            // What the site holds, each as a list of objects: its menu items, the languages of its repository, its form modules.
            yield return itemList("Menu", "Menu", t => new MenuManager(null).GetMenuItems((Site)t).ToList(), new MultiObjectEditorOptions<Menu>
            {
                OnGetFields = e => e.ListFields(new EditableContext()),
                OnNewItem = (e, m) => { m.SiteName = site.FullName; m.Repository = site.Repository ?? "base"; return m; },
            });
            yield return itemList("Languages", "Jazyky", t => new TranslationService().GetAllLanguages(((Site)t).Repository ?? "base"),
                "{\"$type\": \"" + typeof(MultiObjectEditorOptions<Language>).FullName + "\"}");
            yield return itemList("Forms", "Formuláře", t => PersistableHelper.All(new FormPostedConfig { SiteName = ((Site)t).FullName, UUID = "*" }).ToList(),
                new MultiObjectEditorOptions<FormPostedConfig> { OnGetFields = e => e.ListFields(new EditableContext()), OnNewItem = (e, c) => { c.SiteName = site.FullName; return c; } });
        }

        static EditableFieldInfo itemList(string name, string title, Func<object, object> items, object options)
            => new EditableFieldInfo(name) { OnGetValue = items, ShowInList = false }.WithTitle(title).WithEditor("MultiObject", options);

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Upravit web", CreateTitle = "Nový web", GridTitle = "Weby" };
    }

    /// <summary>A page: its name (given once, unique in the site), title, layout, type, publishing and order.</summary>
    public class PageEditable : EditableBase<Page>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            if (context?.ForCreate == true)
                yield return this.Field(it => it.Name).WithTitle("Název (adresa)")
                    .WithNotNull("Název stránky musí být vyplněn.")
                    .WithValidation((f, v, t) => string.IsNullOrEmpty(v as string)
                        || new Page { SiteName = (t as Page)?.SiteName, Name = (string)v }.AsActual(false) == null, "Stránka s tímto názvem již existuje.");
            else
                yield return this.Field(it => it.Name).WithTitle("Název (adresa)").WithEditor(EditFieldType.ReadOnly);
            yield return this.Field(it => it.PageTitle).WithTitle("Titulek");
            yield return this.Field(it => it.Layout).WithTitle("Šablona");
            yield return this.Field(it => it.PageType).WithTitle("Typ stránky").WithEnumItems<PageType>();
            yield return this.Field(it => it.IsPublished).WithTitle("Publikováno");
            yield return this.Field(it => it.Order).WithTitle("Pořadí");
        }

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Upravit stránku", CreateTitle = "Nová stránka", GridTitle = "Stránky" };
    }

    /// <summary>
    /// An item of a page: its type (from the types added by AddPageType), its title and the
    /// parameters its page item service declares.
    /// </summary>
    public class DynamicPageItemEditable : EditableBase<DynamicPageItem>
    {
        static readonly ConcurrentDictionary<string, (string title, bool allowMultiple)> pageTypes = new();

        /// <summary>Offers a type of page items; one that does not allow multiple items is offered only once per page.</summary>
        public static void AddPageType(string key, string title, bool allowMultiple)
            => pageTypes[key] = (title, allowMultiple);

        public static IReadOnlyDictionary<string, (string title, bool allowMultiple)> PageTypes => pageTypes;

        readonly KeyDependencyFactory<IPageItemKeyService, string> itemServices;

        public DynamicPageItemEditable(IServiceProvider serviceProvider)
        {
            itemServices = new KeyDependencyFactory<IPageItemKeyService, string>(serviceProvider);
        }

        IEnumerable<EditableSelectItem> typeItems(object target)
        {
            var item = target as DynamicPageItem;
            var used = item?.Page?.AsActual(false)?.DynamicItems.Where(it => it.UUID != item.UUID).Select(it => it.TypeName).ToHashSet() ?? new HashSet<string>();
            return pageTypes.Where(it => it.Value.allowMultiple || !used.Contains(it.Key) || it.Key == item?.TypeName)
                .OrderBy(it => it.Value.title)
                .Select(it => new EditableSelectItem(it.Value.title, it.Key, it.Key == item?.TypeName));
        }

        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            var item = context.Target as DynamicPageItem;
            var type = this.Field(it => it.TypeName).WithTitle("Typ obsahu");
            if (context.ForCreate)
                yield return type.WithSelectItems(typeItems).WithNotNull("Typ obsahu musí být vybrán.");
            else
                yield return type.WithEditor(EditFieldType.ReadOnly).WithDisplayTemplate(
                    item?.TypeName != null && pageTypes.TryGetValue(item.TypeName, out var t) ? t.title : "{TypeName}");
            yield return this.Field(it => it.Title).WithTitle("Název");
            var service = string.IsNullOrEmpty(item?.TypeName) ? null : itemServices.Get(item.TypeName);
            if (service == null) yield break;
            foreach (var p in service.DefaultParameters)
            {
                var name = p.Name;
                yield return new EditableFieldInfo(name)
                {
                    Title = string.IsNullOrEmpty(p.Title) ? name : p.Title,
                    EditFieldType = p.Type,
                    ShowInList = false,
                    OnGetValue = target => ((DynamicPageItem)target).Parameters.GetValue<object>(name),
                    OnSetValue = (target, value) => ((DynamicPageItem)target).Parameters.SetValue(name, value),
                };
            }
        }

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Upravit obsah stránky", CreateTitle = "Nový obsah stránky", AllowAutosave = false };
    }

    public class MailConfigEditable : EditableBase<MailConfig>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.Field(it => it.UUID).WithTitle("Klíč")
                .WithEditor(context.ForCreate ? EditFieldType.String : EditFieldType.ReadOnly)
                .WithNotNull("Klíč musí být vyplněn.");
            yield return this.Field(it => it.SiteName).WithTitle("Web");
            yield return this.Field(it => it.Subject).WithTitle("Předmět");
            yield return this.Field(it => it.SenderAddress).WithTitle("Odesilatel").WithEditor(EditFieldType.Email).WithEmailValidation();
            yield return this.Field(it => it.RecipientAddresses).WithTitle("Příjemci").WithDescription("Adresy oddělené čárkou nebo středníkem.");
            yield return this.Field(it => it.MailViewName).WithTitle("Šablona");
        }

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Upravit e-mail", CreateTitle = "Nový e-mail", AllowAutosave = false };
    }

    public class ReportConfigEditable : EditableBase<ReportConfig>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.Field(it => it.UUID).WithTitle("Klíč")
                .WithEditor(context.ForCreate ? EditFieldType.String : EditFieldType.ReadOnly)
                .WithNotNull("Klíč musí být vyplněn.");
            yield return this.Field(it => it.SiteName).WithTitle("Web");
            yield return this.Field(it => it.Title).WithTitle("Název");
            yield return this.Field(it => it.DataFile).WithTitle("Datový soubor").WithDescription("JSON nebo CSV soubor v datové složce.");
        }

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Upravit report", CreateTitle = "Nový report", AllowAutosave = false };
    }

    /// <summary>A sent (or failed) message: shown, not edited.</summary>
    public class MessageEditable : EditableBase<Message>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.Field(it => it.Subject).WithTitle("Předmět").WithEditor(EditFieldType.ReadOnly);
            yield return this.Field(it => it.Sender).WithTitle("Odesilatel").WithEditor(EditFieldType.ReadOnly);
            yield return this.Field(it => it.Recipients).WithTitle("Příjemci").WithEditor(EditFieldType.ReadOnly);
            yield return this.Field(it => it.Status).WithTitle("Stav").WithEditor(EditFieldType.ReadOnly);
            yield return this.Field(it => it.UtcCreationDate).WithTitle("Vytvořeno").WithEditor(EditFieldType.ReadOnly);
            yield return this.Field(it => it.UtcSentDate).WithTitle("Odesláno").WithEditor(EditFieldType.ReadOnly);
            yield return this.Field(it => it.Error).WithTitle("Chyba").WithEditor(EditFieldType.TextArea);
        }

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Zpráva", AllowPopupCreate = false, AllowAutosave = false };
    }

    /// <summary>An entry posted through a form.</summary>
    public class FormPostedEditable : EditableBase<FormPosted>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            // The list of the entries searches all three.
            foreach (var field in new[] {
                this.Field(it => it.Name).WithTitle("Jméno"),
                this.Field(it => it.Email).WithTitle("E-mail").WithEditor(EditFieldType.Email).WithEmailValidation(),
                this.Field(it => it.Text).WithTitle("Text").WithEditor(EditFieldType.Memo) })
            {
                field.AllowFilter = true;
                yield return field;
            }
        }

        public override object CreateNew(EditableContext context)
            => new FormPosted { ModuleKey = context.ModuleKey };

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Upravit záznam", CreateTitle = "Nový záznam", AllowAutosave = false };
    }

    /// <summary>A menu item: its title, its link (a page or an external address, the MenuTypeEditor control) and its order.</summary>
    public class MenuEditable : EditableBase<Menu>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.Field(it => it.Title).WithTitle("Název").WithEditor("Translation");
            yield return this.Field(it => it.Page).WithTitle("Odkaz").WithEditor("MenuTypeEditor")
                .WithDisplayTemplate("{Page}{Url}");
            yield return this.Field(it => it.Target).WithTitle("Otevřít").WithHideInList().WithEditor("Enum",
                new EnumItemsOptions { EnumSelectType = EnumSelectType.RadioGroup, Items = { [0] = "Ve stejném okně", [1] = "V novém okně" } });
            yield return this.Field(it => it.Image).WithTitle("Obrázek").WithHideInList().WithEditor("Image", new ImageEditorOptions { MaxWidth = "200px" });
            yield return this.Field(it => it.Description).WithTitle("Popis").WithHideInList().WithEditor("Html");
            yield return this.Field(it => it.Order).WithTitle("Pořadí");
        }

        public override object CreateNew(EditableContext context)
            => new Menu { ModuleKey = context.ModuleKey };

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Upravit položku menu", CreateTitle = "Nová položka menu" };
    }

    /// <summary>A language of a repository.</summary>
    public class LanguageEditable : EditableBase<Language>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.Field(it => it.Code).WithTitle("Kód").WithNotNull("Kód jazyka musí být vyplněn.");
            yield return this.Field(it => it.Name).WithTitle("Název");
            yield return this.Field(it => it.Order).WithTitle("Pořadí");
        }

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Upravit jazyk", CreateTitle = "Nový jazyk" };
    }

    /// <summary>The settings of a form module: its key, menu title, content type, repository and the order of its entries.</summary>
    public class FormPostedConfigEditable : EditableBase<FormPostedConfig>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            var config = context?.Target as FormPostedConfig;
            if (context?.ForCreate == true)
                yield return this.Field(it => it.ModuleKey).WithTitle("Klíč").WithNotNull("Klíč musí být vyplněn.")
                    .WithValidation((f, v, t) => string.IsNullOrEmpty(v as string) || PersistableHelper.Load(new FormPostedConfig { SiteName = config?.SiteName, ModuleKey = (string)v }, false) == null, "Formulář s tímto klíčem již existuje.");
            else
                yield return this.Field(it => it.ModuleKey).WithTitle("Klíč").WithEditor(EditFieldType.ReadOnly);
            yield return this.Field(it => it.MenuTitle).WithTitle("Název v menu");
            yield return this.Field(it => it.ContentType).WithTitle("Typ obsahu").WithHideInList().WithLookupEditor(() => new LookupOptions
            {
                LookupType = LookupType.AutocompleteLookup,
                OnGetData = s => Task.FromResult<System.Collections.IEnumerable>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException ex) { return ex.Types.Where(it => it != null); } })
                    .Where(it => typeof(FormPosted).IsAssignableFrom(it) && !it.IsAbstract && (string.IsNullOrEmpty(s) || it.FullName.Contains(s, StringComparison.CurrentCultureIgnoreCase)))
                    .OrderBy(it => it.FullName).ToList()),
                OnGetValue = it => ((Type)it).FullName,
                OnGetText = it => ((Type)it).FullName,
            });
            yield return this.Field(it => it.Repository).WithTitle("Repozitář").WithLookupEditor(() => new StringLookupOptions(
                PersistableHelper.All(new Elvavex.Contents.Repository("*")).Select(it => it.Name).Prepend("base").ToList()) { AllowNull = false });
            yield return this.Field(it => it.Orders).WithTitle("Řazení").WithHideInList()
                .WithEditor("ListOrderConfigItems", new ListOrderConfigItemEditParam { ModuleContentConfig = config });
        }

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Upravit formulář", CreateTitle = "Nový formulář" };
    }

    /// <summary>The SEO settings of the shown page.</summary>
    public class FrontSeoEditable : EditableBase<FrontSeo>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return this.Field(it => it.HtmlTitle).WithTitle("Titulek stránky");
            yield return this.Field(it => it.HtmlDescription).WithTitle("Popis").WithEditor(EditFieldType.Memo);
            yield return this.Field(it => it.Keywords).WithTitle("Klíčová slova");
            yield return this.Field(it => it.Canonical).WithTitle("Kanonická adresa").WithEditor(EditFieldType.URL);
        }

        public override EditableOptions GetOptions(EditableContext context)
            => new EditableOptions { EditTitle = "Nastavení stránky", AllowAutosave = false, AllowPopupCreate = false };
    }
}
