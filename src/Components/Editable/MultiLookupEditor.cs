/*
 * Edits a property that holds several lookup values, either as one separator-joined string or as a
 * collection, showing one LookupEditor row per entry with a remove button, plus an add button.
 * OnParametersSetAsync picks the storage kind from the property's reflected type and splits the
 * current value into a list of ItemValue wrappers. Each row's LookupEditor edits its wrapper's
 * Value, and after any change valueChanged rebuilds the whole property from the list. The property
 * itself is read and written by name, through ContentBase when the target is one and through
 * reflection otherwise.
 */
using Blazorise;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Reflection;

namespace Elvavex.BlazorAdmin.Components.Editable;

[EditableControl(ControlType = "MultiLookup")]
public class MultiLookupEditor : EditableComponentBase
{
    /// <summary>
    /// Passed unchanged to every row's LookupEditor and also supplies the optional multi-value
    /// converter.
    /// </summary>
    private LookupOptions options;
    /// <summary>
    /// Working list behind the rows; OnParametersSetAsync replaces it from the stored value each
    /// time parameters are set.
    /// </summary>
    private List<ItemValue> values;

    [Parameter] public string PropertyName { get; set; }
    /// <summary>
    /// Reading splits on each character of this string, while writing joins with the whole string;
    /// with the default ";" both agree.
    /// </summary>
    [Parameter] public string StringItemSeparator { get; set; } = ";";

    internal enum PropertyType
    {
        String,
        Enumerable
    }

    private PropertyType propertyType = PropertyType.Enumerable;

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        this.options = GetControlParam<LookupOptions>();
        // Falls back to the field name when no property name is passed in.
        PropertyName = PropertyName ?? base.Field.Name;

        // A missing public property leaves pi null, and the next line then throws.
        var pi = this.Target.GetType().GetProperty(this.PropertyName);
        // Tested before IEnumerable because string also implements IEnumerable and would otherwise
        // be handled as a character collection.
        if (pi.PropertyType == typeof(string))
            propertyType = PropertyType.String;
        else
        {
            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(pi.PropertyType))
                propertyType = PropertyType.Enumerable;
            else
                throw new NotImplementedException($"Property type {pi.PropertyType.Name} is not implemented for multilookup.");
        }

        var val = getValue<object>();
        if (val != null)
            switch (propertyType)
            {
                case PropertyType.String:
                    // Empty entries are dropped, so "a;;b" gives two rows, "a" and "b".
                    this.values = ((string)val).Split(this.StringItemSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                        .Select(it => new ItemValue() { Value = it }).ToList();
                    break;
                case PropertyType.Enumerable:
                    // Each element gets its own wrapper so rows can be edited and removed
                    // independently.
                    this.values = ((System.Collections.IEnumerable)val).Cast<object>().Select(it => new ItemValue() { Value = it }).ToList();
                    break;
                default:
                    throw new NotImplementedException($"Value type {val.GetType().Name} is not implemented for multilookup.");
            }
        else
            this.values = [];
    }

    internal class ItemValue
    {
        public object Value { get; set; }
    }

    /// <summary>
    /// The new row starts with a null Value and the property is not written until that row's lookup
    /// changes.
    /// </summary>
    protected Task addItem()
    {
        values.Add(new ItemValue());
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Rewrites the property right away so the removal persists without any further edit.
    /// </summary>
    internal async Task removeItem(ItemValue item)
    {
        values.Remove(item);
        await valueChanged(null);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The argument is ignored; the stored value is always rebuilt from the whole list.
    /// </summary>
    protected async Task valueChanged(object value)
    {
        switch (this.propertyType)
        {
            case PropertyType.Enumerable:
                var items = values.Select(it => it.Value);
                // Lets the options turn the object sequence into the property's concrete
                // collection type; without a converter the plain sequence of objects is written.
                if (options.MultiValueConverter != null)
                    await setValue(options.MultiValueConverter(items));
                else
                    await setValue(items);
                break;
            case PropertyType.String:
                // Null values become empty segments, e.g. "a", null, "b" gives "a;;b", which the
                // next read collapses back to two items.
                var res = String.Join(this.StringItemSeparator, values.Select(it => it.Value?.ToString()));
                await setValue(res);
                break;
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Reads by PropertyName rather than the field, so an explicit PropertyName redirects where
    /// values come from.
    /// </summary>
    protected override T getNonFieldValue<T>()
    {
        if (this.Target is Elvavex.Contents.ContentBase cb)
            return cb.GetValue(this.PropertyName, default(T));
        else
            return Elvavex.Helpers.ReflectionHelper.GetPropertyValue<T>(this.Target, this.PropertyName);
    }

    protected override void setNonFieldValue(object value)
    {
        if (this.Target is Elvavex.Contents.ContentBase cb)
            cb.SetValue(this.PropertyName, value);
        else
            Elvavex.Helpers.ReflectionHelper.SetPropertyValue(this.Target, this.PropertyName, value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "custom-edit-multi-lookup");
        {
            foreach (var val in values)
            {
                // The row context targets the wrapper, so the LookupEditor bound to "Value" edits
                // that wrapper, while ModuleKey and ForCreate come from this editor's context.
                var context = new Elvavex.Web.Models.EditableContext(val, this.EditableContext.ModuleKey, EditableContext.ForCreate);
                __builder.OpenComponent<Addons>(2);
                __builder.AddComponentParameter(3, "Class", "mb-1");
                __builder.AddAttribute(4, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.OpenComponent<Addon>(5);
                    __builder2.AddComponentParameter(6, "AddonType", AddonType.Body);
                    __builder2.AddAttribute(7, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<LookupEditor>(8);
                        __builder3.AddComponentParameter(9, "PropertyName", "Value");
                        __builder3.AddComponentParameter(10, "EditableContext", context);
                        __builder3.AddComponentParameter(11, "ControlParam", this.options);
                        // Any row change rewrites the whole property through valueChanged.
                        __builder3.AddComponentParameter(12, "AfterChange", EventCallback.Factory.Create<ValueChangeEventArgs<object>>(this, this.valueChanged));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(13, "\r\n            ");
                    __builder2.OpenComponent<Addon>(14);
                    __builder2.AddComponentParameter(15, "AddonType", AddonType.End);
                    __builder2.AddAttribute(16, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<Button>(17);
                        __builder3.AddComponentParameter(18, "Color", Color.Secondary);
                        // Removes this exact wrapper by reference, so rows with equal values stay
                        // distinct.
                        __builder3.AddComponentParameter(19, "Clicked", EventCallback.Factory.Create(this, () => removeItem(val)));
                        __builder3.AddAttribute(20, "ChildContent", (RenderFragment)(__builder4 =>
                        {
                            __builder4.OpenComponent<Icon>(21);
                            __builder4.AddComponentParameter(22, "Name", IconName.Remove);
                            __builder4.CloseComponent();
                        }));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
            }

            __builder.OpenComponent<Button>(23);
            __builder.AddComponentParameter(24, "Color", Color.Secondary);
            __builder.AddComponentParameter(25, "Clicked", EventCallback.Factory.Create(this, this.addItem));
            __builder.AddAttribute(26, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<Icon>(27);
                __builder2.AddComponentParameter(28, "Name", IconName.Add);
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }
}
