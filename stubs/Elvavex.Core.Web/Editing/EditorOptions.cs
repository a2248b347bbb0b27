// Stand-in for the framework: options of the field editors (lookups, enums, images, numbers, object lists, list orders).
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Elvavex.Web.Models;

namespace Elvavex.Web.Components.Editable
{
    public enum LookupType
    {
        /// <summary>A select of all items.</summary>
        StaticData,
        AutocompleteLookup,
        ExpandableAutocompleteLookup,
        /// <summary>Checks; the value holds the checked item values between separators.</summary>
        FlagsLookup,
    }

    /// <summary>Where the items of a lookup come from and how an item gives its value and text.</summary>
    public class LookupOptions
    {
        public LookupType LookupType { get; set; } = LookupType.StaticData;
        /// <summary>Whether no item may be chosen; the select shows no empty item, so it is off by default.</summary>
        public bool AllowNull { get; set; }
        public string CheckSeparator { get; set; } = ";";
        /// <summary>Makes the value of a multi lookup property from the chosen values.</summary>
        public Func<IEnumerable<object>, object> MultiValueConverter { get; set; }
        /// <summary>The items, filtered by the search text (null for all).</summary>
        public Func<string, Task<IEnumerable>> OnGetData { get; set; }
        public Func<object, string> OnGetValue { get; set; }
        public Func<object, string> OnGetText { get; set; }

        public virtual async Task<IEnumerable> GetData(string search)
        {
            var data = OnGetData != null ? await OnGetData(search) : Array.Empty<object>();
            if (string.IsNullOrEmpty(search) || OnGetData != null) return data;
            return data.Cast<object>().Where(it => (GetLookupText(it) ?? "").Contains(search, StringComparison.CurrentCultureIgnoreCase)).ToList();
        }

        public virtual string GetValue(object item) => item == null ? null : OnGetValue != null ? OnGetValue(item) : item.ToString();

        public virtual string GetLookupText(object item) => item == null ? null : OnGetText != null ? OnGetText(item) : item.ToString();

        /// <summary>The text of the item with the value; the value itself when no item has it.</summary>
        public virtual async Task<string> GetSelectedText(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            foreach (var item in await GetData(null))
                if (GetValue(item) == value) return GetLookupText(item);
            return value;
        }
    }

    /// <summary>A lookup of fixed strings (optionally with titles).</summary>
    public class StringLookupOptions : LookupOptions
    {
        public IDictionary<string, string> Items { get; }

        public StringLookupOptions(IEnumerable<string> values)
            : this(values.Distinct().ToDictionary(it => it, it => it))
        {
        }

        public StringLookupOptions(IDictionary<string, string> valuesWithTitles)
        {
            Items = valuesWithTitles;
            OnGetData = s => Task.FromResult<IEnumerable>(Items.Where(it => string.IsNullOrEmpty(s)
                || it.Value.Contains(s, StringComparison.CurrentCultureIgnoreCase)).ToList());
            OnGetValue = it => ((KeyValuePair<string, string>)it).Key;
            OnGetText = it => ((KeyValuePair<string, string>)it).Value;
        }
    }
}

namespace Elvavex.Web.Services.Editable
{
    public enum EnumSelectType
    {
        /// <summary>The text of the value only.</summary>
        Text,
        /// <summary>A select.</summary>
        Designer,
        RadioGroup,
        /// <summary>Flags: one check per item.</summary>
        CheckBoxList,
    }

    /// <summary>Items (int value and label) of the Enum editor and how they are shown.</summary>
    public interface IEnumOptions
    {
        EnumSelectType EnumSelectType { get; }
        Dictionary<int, string> GetItems();
    }

    /// <summary>Items of an enum type; labels from [Display] or [Description], else the names.</summary>
    public class EnumOptions<TEnum> : IEnumOptions where TEnum : struct, System.Enum
    {
        public EnumSelectType EnumSelectType { get; set; } = EnumSelectType.Designer;

        public Dictionary<int, string> GetItems()
        {
            var res = new Dictionary<int, string>();
            foreach (var fi in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var key = Convert.ToInt32(fi.GetValue(null));
                if (res.ContainsKey(key)) continue;
                res[key] = fi.GetCustomAttribute<DisplayAttribute>()?.GetName()
                    ?? fi.GetCustomAttribute<DescriptionAttribute>()?.Description ?? fi.Name;
            }
            return res;
        }
    }

    /// <summary>Fixed items of the Enum editor.</summary>
    public class EnumItemsOptions : IEnumOptions
    {
        public EnumSelectType EnumSelectType { get; set; } = EnumSelectType.Designer;
        public Dictionary<int, string> Items { get; set; } = new();
        public Dictionary<int, string> GetItems() => Items;
    }

    public class ImageEditorOptions
    {
        /// <summary>CSS size, e.g. "300px".</summary>
        public string MaxWidth { get; set; }
        public string MaxHeight { get; set; }
    }

    public class FloatEditOptions
    {
        public string Culture { get; set; }
        public string DecimalsSeparator { get; set; } = ",";
        public int Decimals { get; set; } = 2;
    }

    /// <summary>Options of the editor of a list of objects held by a field.</summary>
    public interface IMultiObjectEditorOptions
    {
        Type GetItemType();
    }

    public class MultiObjectEditorOptions<TItem> : IMultiObjectEditorOptions
    {
        /// <summary>The columns; the item editable's fields when not set.</summary>
        public Func<IEditable<TItem>, IEnumerable<EditableFieldInfo>> OnGetFields { get; set; }
        /// <summary>Prepares a new item before it is edited.</summary>
        public Func<IEditable<TItem>, TItem, TItem> OnNewItem { get; set; }
        /// <summary>The items; the field value when not set or when it gives null.</summary>
        public Func<Elvavex.Web.Services.GetDataContext<TItem>, Task<IEnumerable<TItem>>> OnGetData { get; set; }

        public Type GetItemType() => typeof(TItem);
    }
}

namespace Elvavex.WebModules.Configs
{
    /// <summary>Options of the editor of a list's sort orders: the config whose content type gives the properties.</summary>
    public class ListOrderConfigItemEditParam
    {
        public IModuleContentConfig ModuleContentConfig { get; set; }
    }
}
