// Stand-in for Blazorise: Select/SelectItem and RadioGroup/Radio, raising their change callbacks with the chosen item's typed value.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

/// <summary>A native select. Options carry their value as text; a change is mapped back to the item's own Value object.</summary>
public class Select<TValue> : BaseInputComponent<TValue>
{
    [Parameter] public TValue SelectedValue { get; set; }
    [Parameter] public EventCallback<TValue> SelectedValueChanged { get; set; }

    private readonly List<SelectItem<TValue>> items = new();

    internal void Register(SelectItem<TValue> item) => items.Add(item);
    internal void Unregister(SelectItem<TValue> item) => items.Remove(item);

    protected override TValue ParameterValue => SelectedValue;
    protected override Task RaiseChangedAsync(TValue value) => SelectedValueChanged.InvokeAsync(value);

    private async Task onChange(ChangeEventArgs e)
    {
        var text = e.Value?.ToString() ?? "";
        var item = items.FirstOrDefault(i => ValueConvert.Format(i.Value) == text);
        if (item != null) await ChangeValueAsync(item.Value);
        else if (ValueConvert.TryParse<TValue>(text, System.Globalization.CultureInfo.InvariantCulture, out var v)) await ChangeValueAsync(v);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenInput(b, "select", "custom-select");
        b.AddAttribute(10, "value", ValueConvert.Format(CurrentValue));
        b.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        b.OpenComponent<CascadingValue<Select<TValue>>>(12);
        b.AddComponentParameter(13, "Value", this);
        b.AddComponentParameter(14, "IsFixed", true);
        b.AddComponentParameter(15, "ChildContent", ChildContent);
        b.CloseComponent();
        b.CloseElement();
        b.AddContent(16, Feedback);
    }
}

public class SelectItem<TValue> : BaseComponent, IDisposable
{
    [Parameter] public TValue Value { get; set; }
    [CascadingParameter] public Select<TValue> ParentSelect { get; set; }

    protected override void OnInitialized() => ParentSelect?.Register(this);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "option");
        b.AddAttribute(1, "value", ValueConvert.Format(Value));
        AddRootAttributes(b, 2, null);
        b.AddContent(5, ChildContent);
        b.CloseElement();
    }

    public void Dispose() => ParentSelect?.Unregister(this);
}

/// <summary>Radio buttons sharing one name; the checked one is the Radio whose Value equals CheckedValue.</summary>
public class RadioGroup<TValue> : BaseInputComponent<TValue>
{
    [Parameter] public TValue CheckedValue { get; set; }
    [Parameter] public EventCallback<TValue> CheckedValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> CheckedValueExpression { get; set; }

    internal readonly string GroupName = NewId();

    protected override TValue ParameterValue => CheckedValue;
    protected override Task RaiseChangedAsync(TValue value) => CheckedValueChanged.InvokeAsync(value);

    internal TValue Current => CurrentValue;
    internal bool IsDisabled => Disabled || ReadOnly;

    internal async Task SelectAsync(TValue value)
    {
        await ChangeValueAsync(value);
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "role", "radiogroup");
        AddRootAttributes(b, 2, Classes("radio-group", ValidationClass));
        b.OpenComponent<CascadingValue<RadioGroup<TValue>>>(5);
        b.AddComponentParameter(6, "Value", this);
        b.AddComponentParameter(7, "ChildContent", ChildContent);
        b.CloseComponent();
        b.AddContent(8, Feedback);
        b.CloseElement();
    }
}

public class Radio<TValue> : BaseComponent
{
    [Parameter] public TValue Value { get; set; }
    [CascadingParameter] public RadioGroup<TValue> Group { get; set; }

    private readonly string id = NewId();

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, "form-check form-check-inline");
        b.OpenElement(4, "input");
        b.AddAttribute(5, "type", "radio");
        b.AddAttribute(6, "class", "form-check-input");
        b.AddAttribute(7, "id", id);
        b.AddAttribute(8, "name", Group?.GroupName);
        b.AddAttribute(9, "value", ValueConvert.Format(Value));
        b.AddAttribute(10, "checked", Group != null && EqualityComparer<TValue>.Default.Equals(Group.Current, Value));
        b.AddAttribute(11, "disabled", Group?.IsDisabled == true);
        if (Group != null)
            b.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Group.SelectAsync(Value)));
        b.CloseElement();
        b.OpenElement(13, "label");
        b.AddAttribute(14, "class", "form-check-label");
        b.AddAttribute(15, "for", id);
        b.AddContent(16, ChildContent);
        b.CloseElement();
        b.CloseElement();
    }
}
