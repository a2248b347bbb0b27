/*
 * Edits one value of a target, read and written by property name, through a lookup whose form
 * follows the LookupType in the control's LookupOptions. The forms are a select over loaded items,
 * a searched autocomplete, read-only text showing the selected item, or one checkbox per item with
 * the checked values stored as one separator-joined string. OnParametersSetAsync loads the
 * options, defaults the property name to the field's name and calls refreshData. refreshData loads
 * the item list or the selected item's text, depending on the type. Selection callbacks store the
 * new value through setValue. The flags path also drops the cached split values so the checkboxes
 * are rebuilt from the stored string.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Services;
using Blazorise;
using Blazorise.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Editable
{
    [EditableControl(ControlType = "Lookup")]
    public class LookupEditor : Elvavex.Web.Components.EditableComponentBase
    {
        /// <summary>
        /// Name of the property read and written on the target by getNonFieldValue and
        /// setNonFieldValue. When not given, it falls back to Field.Name.
        /// </summary>
        [Parameter] public string PropertyName { get; set; }
        [Inject] ImageService imageService { get; set; } = null;

        protected LookupOptions options { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "custom-edit-lookup");
            // The switch has no default, so an unlisted lookup type renders only the empty wrapper
            // div.
            switch (options.LookupType)
            {
                case Web.Components.Editable.LookupType.StaticData:
                    builder.OpenComponent<Select<string>>(2);
                    builder.AddComponentParameter(3, "SelectedValue", getValue<string>());
                    builder.AddComponentParameter(4, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, v => setValue(v)));
                    builder.AddAttribute(5, "ChildContent", (RenderFragment)(itemsBuilder =>
                    {
                        // The items come from refreshData. Each option's value comes from
                        // options.GetValue and its text from GetLookupText.
                        foreach (var item in data)
                        {
                            itemsBuilder.OpenComponent<SelectItem<string>>(6);
                            itemsBuilder.AddComponentParameter(7, "Value", options.GetValue(item));
                            itemsBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(9, options.GetLookupText(item))));
                            itemsBuilder.CloseComponent();
                        }
                    }));
                    builder.CloseComponent();
                    break;
                case Web.Components.Editable.LookupType.AutocompleteLookup:
                    // Data starts empty and is replaced by autocompleteSearch on each
                    // SearchChanged. A picked value goes to valueChanged, which stores it and
                    // reloads the placeholder text.
                    builder.OpenComponent<Autocomplete<object, string>>(10);
                    builder.AddComponentParameter(11, "Filter", AutocompleteFilter.Contains);
                    builder.AddComponentParameter(12, "Data", autocompleteData);
                    builder.AddComponentParameter(13, "SearchChanged", EventCallback.Factory.Create<string>(this, autocompleteSearch));
                    builder.AddComponentParameter(14, "SelectedValue", getValue<string>());
                    builder.AddComponentParameter(15, "ValueField", new Func<object, string>(item => options.GetValue(item)));
                    builder.AddComponentParameter(16, "TextField", new Func<object, string>(item => options.GetLookupText(item)));
                    builder.AddComponentParameter(17, "Placeholder", placeHolder);
                    builder.AddComponentParameter(18, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
                    builder.AddComponentReferenceCapture(19, value => ac = (Autocomplete<object, string>)value);
                    builder.CloseComponent();
                    break;
                case Web.Components.Editable.LookupType.ExpandableAutocompleteLookup:
                    // This type offers no editing here. It only shows the text that refreshData
                    // loaded for the stored value.
                    builder.OpenComponent<Text>(20);
                    builder.AddAttribute(21, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(22, placeHolder)));
                    builder.CloseComponent();
                    break;
                case Web.Components.Editable.LookupType.FlagsLookup:
                    // One checkbox per item, checked when its value is among the split stored
                    // values. Each callback captures its own loop item, so it toggles that item's
                    // flag.
                    foreach (var item in data)
                    {
                        builder.OpenComponent<Check<bool>>(23);
                        builder.AddComponentParameter(24, "Checked", isMultiChecked(item));
                        builder.AddComponentParameter(25, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => setFlag(v, options.GetValue(item))));
                        builder.AddAttribute(26, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(27, options.GetLookupText(item))));
                        builder.CloseComponent();
                    }
                    break;
            }
            builder.CloseElement();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            options = GetControlParam<LookupOptions>();
            // The default is applied only when PropertyName is null, so a name given as a
            // parameter wins.
            PropertyName = PropertyName ?? Field.Name;
            // The checked flags are read again from the value that may have changed.
            values = null;
            await refreshData();
        }
        string[] values = null;
        /// <summary>
        /// The stored string is split lazily and cached until OnParametersSetAsync or setFlag
        /// clears it. With ";", the value ";A;B;" splits to A and B, so items A and B are checked.
        /// An item AB is not checked, because the match is exact.
        /// </summary>
        bool isMultiChecked(object item)
        {
            if (values == null) values = (getValue<string>() ?? "").Split(options.CheckSeparator, StringSplitOptions.RemoveEmptyEntries);
            string itemValue = options.GetValue(item);
            return values.Contains(itemValue);
        }
        /// <summary>
        /// The value is stored first, so refreshData reads the new value when it looks up the
        /// placeholder text.
        /// </summary>
        protected async Task valueChanged(string value)
        {
            await setValue(value);
            await refreshData();
        }
        protected async Task refreshData()
        {
            string val = getValue<string>();
            switch (options.LookupType)
            {
                case Web.Components.Editable.LookupType.StaticData:
                case Web.Components.Editable.LookupType.FlagsLookup:
                    data = await options.GetData(null);
                    // When nothing is stored and null is not allowed, the first item's value is
                    // written so the stored value matches the shown choice. The inequality check
                    // skips the write when both are null.
                    if (string.IsNullOrEmpty(val) && !options.AllowNull)
                    {
                        var first = data.Cast<object>().Select(it => options.GetValue(it)).FirstOrDefault();
                        if (first != val) await setValue(first);
                    }
                    break;
                case Web.Components.Editable.LookupType.AutocompleteLookup:
                case Web.Components.Editable.LookupType.ExpandableAutocompleteLookup:
                    // The autocomplete types load no list here, only the display text for the
                    // current value.
                    placeHolder = await options.GetSelectedText(val);
                    break;
            }
        }
        protected Autocomplete<object, string> ac;
        protected string placeHolder;
        protected IEnumerable<object> autocompleteData = Array.Empty<object>();
        protected async Task autocompleteSearch(string search)
        {
            // Each search replaces the offered items with what GetData returns for that text.
            autocompleteData = (await options.GetData(search)).Cast<object>();
        }
        protected IEnumerable data = new object[0];
        protected async Task setFlag(bool selected, string flag)
        {
            // A null stored value counts as empty, so selecting B then gives ";B;".
            string value = getValue<string>() ?? "";
            // The value is kept wrapped in separators, and a flag is found with its separators, so
            // "A" is not found inside ";AB;". With ";", selecting B on ";A;" gives ";A;;B;", which
            // collapses to ";A;B;". Clearing A then gives ";B;".
            var wrapped = options.CheckSeparator + flag + options.CheckSeparator;
            if (!selected && value.Contains(wrapped)) value = value.Replace(wrapped, options.CheckSeparator);
            if (selected && !value.Contains(wrapped)) value += wrapped;
            await setValue(value.Replace(options.CheckSeparator + options.CheckSeparator, options.CheckSeparator));
            // Cleared after the write so the next isMultiChecked call splits the new value.
            values = null;
        }

        /// <summary>
        /// ContentBase targets are read by name with default(T) as the fallback. Any other target
        /// is read through reflection on the property named PropertyName.
        /// </summary>
        protected override T getNonFieldValue<T>()
        {
            if (Target is ContentBase content) return content.GetValue<T>(PropertyName, default(T));
            else return ReflectionHelper.GetPropertyValue<T>(Target, PropertyName);
        }

        /// <summary>
        /// Writes follow the same split as reads, passing the value on as an untyped object.
        /// </summary>
        protected override void setNonFieldValue(object value)
        {
            if (Target is ContentBase content) content.SetValue<object>(PropertyName, value);
            else ReflectionHelper.SetPropertyValue<object, object>(Target, PropertyName, value);
        }
    }
}
