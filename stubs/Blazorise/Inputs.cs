// Stand-in for Blazorise: the text, memo, numeric, date and check inputs; each raises its change callback with the typed value.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

/// <summary>
/// Shared input behaviour: the shown value follows the parameter when the parameter changes and the
/// user's edits otherwise; an enclosing Validation gets the value and validates on each change.
/// </summary>
public abstract class BaseInputComponent<TValue> : BaseComponent
{
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public RenderFragment Feedback { get; set; }
    [CascadingParameter] public Validation ParentValidation { get; set; }

    protected TValue CurrentValue { get; set; }
    private TValue lastParameter;
    private bool initialized;

    protected abstract TValue ParameterValue { get; }
    protected abstract Task RaiseChangedAsync(TValue value);

    protected override void OnParametersSet()
    {
        var p = ParameterValue;
        if (!initialized || !EqualityComparer<TValue>.Default.Equals(p, lastParameter))
        {
            CurrentValue = p;
            lastParameter = p;
            initialized = true;
        }
        ParentValidation?.SetValue(CurrentValue);
    }

    protected async Task ChangeValueAsync(TValue value)
    {
        CurrentValue = value;
        await RaiseChangedAsync(value);
        ParentValidation?.NotifyValueChanged(value);
    }

    protected string ValidationClass => ParentValidation?.Status switch
    {
        ValidationStatus.Error => "is-invalid",
        ValidationStatus.Success => "is-valid",
        _ => null
    };

    /// <summary>Renders an input element with the common attributes; the caller adds type/value/handler before closing it.</summary>
    protected void OpenInput(RenderTreeBuilder b, string tag, string classes)
    {
        b.OpenElement(0, tag);
        AddRootAttributes(b, 1, Classes(classes, ValidationClass));
        b.AddAttribute(4, "placeholder", Placeholder);
        b.AddAttribute(5, "readonly", ReadOnly);
        b.AddAttribute(6, "disabled", Disabled);
    }
}

public class TextEdit : BaseInputComponent<string>
{
    [Parameter] public string Text { get; set; }
    [Parameter] public EventCallback<string> TextChanged { get; set; }
    [Parameter] public TextRole Role { get; set; }

    protected override string ParameterValue => Text;
    protected override Task RaiseChangedAsync(string value) => TextChanged.InvokeAsync(value);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Attributes are written after the own handler, so an onchange passed by the caller is kept as well.
        OpenInput(b, "input", "form-control");
        b.AddAttribute(10, "type", Role.ToString().ToLowerInvariant());
        b.AddAttribute(11, "value", CurrentValue);
        b.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChangeValueAsync(e.Value?.ToString())));
        b.CloseElement();
        b.AddContent(13, Feedback);
    }
}

public class MemoEdit : BaseInputComponent<string>
{
    [Parameter] public string Text { get; set; }
    [Parameter] public EventCallback<string> TextChanged { get; set; }
    [Parameter] public int? Rows { get; set; }

    protected override string ParameterValue => Text;
    protected override Task RaiseChangedAsync(string value) => TextChanged.InvokeAsync(value);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenInput(b, "textarea", "form-control");
        if (Rows != null) b.AddAttribute(10, "rows", Rows.Value);
        b.AddAttribute(11, "value", CurrentValue);
        b.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChangeValueAsync(e.Value?.ToString())));
        b.CloseElement();
        b.AddContent(13, Feedback);
    }
}

/// <summary>A number typed as text: shown with Culture (or the current culture), DecimalsSeparator and Decimals; "." and "," are both read as the decimal separator.</summary>
public class NumericEdit<TValue> : BaseInputComponent<TValue>
{
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public string Culture { get; set; }
    [Parameter] public string DecimalsSeparator { get; set; }
    [Parameter] public int Decimals { get; set; } = 2;

    protected override TValue ParameterValue => Value;
    protected override Task RaiseChangedAsync(TValue value) => ValueChanged.InvokeAsync(value);

    private static bool isInteger => (Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue)) is var t
        && (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte));

    private CultureInfo culture => string.IsNullOrEmpty(Culture) ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(Culture);

    private string format(TValue v)
    {
        if (v == null) return "";
        if (isInteger) return ValueConvert.Format(v, CultureInfo.InvariantCulture);
        var nf = (NumberFormatInfo)culture.NumberFormat.Clone();
        if (!string.IsNullOrEmpty(DecimalsSeparator)) nf.NumberDecimalSeparator = DecimalsSeparator;
        var d = Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        return d.ToString("0." + new string('#', Math.Max(Decimals, 0)), nf);
    }

    private async Task onChange(ChangeEventArgs e)
    {
        var text = (e.Value?.ToString() ?? "").Replace(" ", "").Replace("\u00a0", "");
        if (!string.IsNullOrEmpty(DecimalsSeparator)) text = text.Replace(DecimalsSeparator, ".");
        text = text.Replace(",", ".");
        if (ValueConvert.TryParse<TValue>(text, CultureInfo.InvariantCulture, out var value))
        {
            if (!isInteger && value != null && Decimals >= 0)
                value = (TValue)Convert.ChangeType(Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), Decimals),
                    Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue), CultureInfo.InvariantCulture);
            await ChangeValueAsync(value);
        }
        else StateHasChanged(); // unreadable text: show the last value again
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenInput(b, "input", "form-control");
        // Blazorise renders NumericEdit as a number input. This stub takes plain text and parses
        // it itself, so either separator is accepted.
        b.AddAttribute(10, "type", "text");
        b.AddAttribute(11, "inputmode", isInteger ? "numeric" : "decimal");
        b.AddAttribute(12, "value", format(CurrentValue));
        b.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        b.CloseElement();
        b.AddContent(14, Feedback);
    }
}

/// <summary>A native date (or date and time) input.</summary>
public class DateEdit<TValue> : BaseInputComponent<TValue>
{
    [Parameter] public TValue Date { get; set; }
    [Parameter] public EventCallback<TValue> DateChanged { get; set; }
    [Parameter] public DateInputMode InputMode { get; set; }
    /// <summary>Written as the input's pattern attribute.</summary>
    [Parameter] public string Pattern { get; set; }

    protected override TValue ParameterValue => Date;
    protected override Task RaiseChangedAsync(TValue value) => DateChanged.InvokeAsync(value);

    private string format => InputMode == DateInputMode.DateTime ? "yyyy-MM-ddTHH:mm:ss" : "yyyy-MM-dd";

    private string formatValue(TValue v) => v switch
    {
        DateTime d => d.ToString(format, CultureInfo.InvariantCulture),
        DateTimeOffset d => d.ToString(format, CultureInfo.InvariantCulture),
        _ => ""
    };

    private async Task onChange(ChangeEventArgs e)
    {
        if (ValueConvert.TryParse<TValue>(e.Value?.ToString(), CultureInfo.InvariantCulture, out var value))
            await ChangeValueAsync(value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        OpenInput(b, "input", "form-control");
        b.AddAttribute(10, "type", InputMode == DateInputMode.DateTime ? "datetime-local" : "date");
        if (InputMode == DateInputMode.DateTime) b.AddAttribute(11, "step", "1");
        b.AddAttribute(12, "pattern", Pattern);
        b.AddAttribute(13, "value", formatValue(CurrentValue));
        b.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        b.CloseElement();
        b.AddContent(15, Feedback);
    }
}

/// <summary>A checkbox with its content as label; TValue is bool or bool?.</summary>
public class Check<TValue> : BaseInputComponent<TValue>
{
    [Parameter] public TValue Checked { get; set; }
    [Parameter] public EventCallback<TValue> CheckedChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> CheckedExpression { get; set; }
    [Parameter] public bool Inline { get; set; }

    private readonly string id = NewId();

    protected override TValue ParameterValue => Checked;
    protected override Task RaiseChangedAsync(TValue value) => CheckedChanged.InvokeAsync(value);

    private Task onChange(ChangeEventArgs e)
    {
        var on = e.Value is bool v ? v : string.Equals(e.Value?.ToString(), "true", StringComparison.OrdinalIgnoreCase) || e.Value?.ToString() == "on";
        return ChangeValueAsync((TValue)(object)on);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, Classes("form-check", Inline ? "form-check-inline" : null));
        b.OpenElement(4, "input");
        b.AddAttribute(5, "type", "checkbox");
        b.AddAttribute(6, "id", id);
        b.AddAttribute(7, "class", Classes("form-check-input", ValidationClass));
        b.AddAttribute(8, "checked", CurrentValue is bool c && c);
        b.AddAttribute(9, "disabled", Disabled || ReadOnly);
        b.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
        b.CloseElement();
        b.OpenElement(11, "label");
        b.AddAttribute(12, "class", "form-check-label");
        b.AddAttribute(13, "for", id);
        b.AddContent(14, ChildContent);
        b.CloseElement();
        b.AddContent(15, Feedback);
        b.CloseElement();
    }
}
