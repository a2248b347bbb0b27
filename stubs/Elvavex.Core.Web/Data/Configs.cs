// Stand-in for the framework: the config and small content types kept by the persistence (mails, reports, blocks, labels, menus, forms, languages).
using System.Text.Json;
using System.Text.Json.Serialization;
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.WebModules.Configs;

namespace Elvavex.Config
{
    /// <summary>Configuration of one module instance (by its key) in a site.</summary>
    public interface IModuleConfig
    {
        string ModuleKey { get; set; }
        string SiteName { get; set; }
    }
}

namespace Elvavex.WebModules.Configs
{
    /// <summary>A module config listing content, in the given order.</summary>
    public interface IModuleContentConfig : IModuleConfig
    {
        ListOrderConfigItems Orders { get; set; }
    }

    /// <summary>One sort key of a list: a property and its direction.</summary>
    public class ListOrderConfigItem
    {
        public string Property { get; set; }
        public bool Ascending { get; set; } = true;
    }

    public class ListOrderConfigItems : List<ListOrderConfigItem>
    {
    }

    /// <summary>Base of the module configs: stored per site under the module key.</summary>
    public abstract class ModuleConfigBase : PersistableBase, ISitePersistable, IModuleConfig
    {
        public string SiteName { get; set; }
        public string ModuleKey { get; set; }

        [JsonIgnore]
        public override string UUID { get => ModuleKey; set => ModuleKey = value; }
    }

    /// <summary>Settings of a menu module: the page new items go under and the layout of new pages.</summary>
    public class MenuConfig : ModuleConfigBase
    {
        public string Title { get; set; }
        public string RootPage { get; set; }
        public string NewPageLayout { get; set; }
    }

    /// <summary>Settings of a form module: the content type of its posted entries and its admin menu title.</summary>
    public class FormPostedConfig : ModuleConfigBase, IModuleContentConfig
    {
        public string MenuTitle { get; set; }

        /// <summary>Full name of a type derived from FormPosted (empty: FormPosted itself).</summary>
        public string ContentType { get; set; }

        public string Repository { get; set; } = "base";
        public ListOrderConfigItems Orders { get; set; } = new();
    }
}

namespace Elvavex.WebModules.Models
{
    /// <summary>An entry posted through a form module.</summary>
    public class FormPosted : ContentBase
    {
        public string ModuleKey { get; set; }
        public string SiteName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Text { get; set; }
    }

    /// <summary>A menu item: a link to a page of the site or to an external address.</summary>
    public class Menu : ContentBase
    {
        public string SiteName { get; set; }
        public string ModuleKey { get; set; }
        public string Title { get; set; }
        public string Page { get; set; }
        public string Url { get; set; }
        public int Order { get; set; }
        /// <summary>Address of the item's image.</summary>
        public string Image { get; set; }
        /// <summary>HTML shown with the item.</summary>
        public string Description { get; set; }
        /// <summary>Where the link opens: 0 the same window, 1 a new one.</summary>
        public int Target { get; set; }
    }
}

namespace Elvavex.Web.Config
{
    /// <summary>Settings of one kind of mail: sender, recipients, subject and the template (view) it is written from.</summary>
    public class MailConfig : PersistableBase, ISitePersistable
    {
        public override string UUID { get; set; }
        public string SiteName { get; set; }
        public string Subject { get; set; }
        public string SenderAddress { get; set; }
        public string RecipientAddresses { get; set; }

        /// <summary>Template file, relative to the data folder's "mails" folder (or a virtual path).</summary>
        public string MailViewName { get; set; }
    }

    public enum MessageStatus
    {
        Created,
        Sent,
        Error
    }

    /// <summary>A message written from a mail config; <see cref="Text"/> is the virtual path of its HTML.</summary>
    public class Message : PersistableBase, ISitePersistable
    {
        public override string UUID { get; set; } = Guid.NewGuid().ToString("N");
        public string SiteName { get; set; }
        public string MailConfig { get; set; }
        public string Subject { get; set; }
        public string Sender { get; set; }
        public string Recipients { get; set; }
        public string Text { get; set; }
        public string Error { get; set; }
        public MessageStatus Status { get; set; }
        public DateTime UtcCreationDate { get; set; } = DateTime.UtcNow;
        public DateTime? UtcSentDate { get; set; }

        /// <summary>The status, taking a recorded error into account.</summary>
        public MessageStatus GetStatus() => !string.IsNullOrEmpty(Error) ? MessageStatus.Error : Status;
    }
}

namespace Elvavex.Web.Models
{
    /// <summary>Settings of a report: its data file (JSON array or CSV in the data folder).</summary>
    public class ReportConfig : PersistableBase, ISitePersistable
    {
        public override string UUID { get; set; }
        public string SiteName { get; set; }
        public string Title { get; set; }
        public string DataFile { get; set; }
    }

    /// <summary>A named block of HTML of a site.</summary>
    public class HtmlBlock : PersistableBase, ISitePersistable
    {
        public HtmlBlock() { }

        public HtmlBlock(Site site, string name)
        {
            SiteName = site?.FullName;
            Name = name;
        }

        public string SiteName { get; set; }
        public string Name { get; set; }
        public string Body { get; set; }

        [JsonIgnore]
        public override string UUID { get => Name; set => Name = value; }
    }

    /// <summary>A short text of a site, by category and name.</summary>
    public class Label : PersistableBase, ISitePersistable
    {
        public Label() { }

        public Label(Site site, string category, string name, string value)
        {
            SiteName = site?.FullName;
            Category = category;
            Name = name;
            Value = value;
            UUID = string.IsNullOrEmpty(category) ? name : $"{category}.{name}";
        }

        public override string UUID { get; set; }
        public string SiteName { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A language content can be translated to.</summary>
    public class Language : ContentBase
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
    }

    /// <summary>The text of one property of one object in one language.</summary>
    public class LangTranslation : ContentBase
    {
        public string LanguageUUID { get; set; }
        public string ObjectUUID { get; set; }
        public string ObjectName { get; set; }
        public string PropertyName { get; set; }
        public string Value { get; set; }
    }
}

namespace Elvavex.Web.Models.Mvc
{
    /// <summary>A dictionary with typed reads (stored JSON values are converted) and writes.</summary>
    public class ValueDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public T GetValue<T>(TKey key, T defaultValue = default)
        {
            if (key == null || !TryGetValue(key, out var value) || value == null) return defaultValue;
            object v = value;
            if (v is T typed) return typed;
            if (v is JsonElement json)
            {
                if (json.ValueKind == JsonValueKind.Null || json.ValueKind == JsonValueKind.Undefined) return defaultValue;
                if (typeof(T) == typeof(string)) return (T)(object)(json.ValueKind == JsonValueKind.String ? json.GetString() : json.GetRawText());
                return json.Deserialize<T>();
            }
            return (T)Elvavex.Helpers.ReflectionHelper.ChangeType(v, typeof(T));
        }

        public void SetValue(TKey key, TValue value) => this[key] = value;
    }
}
