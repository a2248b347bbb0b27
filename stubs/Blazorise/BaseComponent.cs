// Stand-in for Blazorise: the small base every component derives from (Class, Style, ChildContent, unmatched attributes on the root element).
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise;

public abstract class BaseComponent : ComponentBase
{
    [Parameter] public string Class { get; set; }
    [Parameter] public string Style { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public IFluentSpacing Margin { get; set; }

    /// <summary>Every attribute the caller passes that is not a parameter (title, id, name, form, onclick, ...).</summary>
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected static string Classes(params string[] parts)
        => string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));

    /// <summary>Writes class (own classes + margin + Class), style and the captured attributes, except those named in <paramref name="skip"/>. Uses sequence numbers seq..seq+2.</summary>
    protected void AddRootAttributes(RenderTreeBuilder b, int seq, string ownClasses, params string[] skip)
    {
        var cls = Classes(ownClasses, Margin?.Class, Class);
        if (cls.Length > 0) b.AddAttribute(seq, "class", cls);
        if (!string.IsNullOrEmpty(Style)) b.AddAttribute(seq + 1, "style", Style);
        if (Attributes != null)
            b.AddMultipleAttributes(seq + 2, skip.Length == 0 ? Attributes
                : Attributes.Where(kv => !skip.Contains(kv.Key, StringComparer.OrdinalIgnoreCase)));
    }

    protected object GetAttribute(string name)
        => Attributes?.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>Calls a handler the caller passed as an attribute (e.g. onclick) from the component's own handler.</summary>
    protected static async Task InvokeHandlerAsync(object handler, MouseEventArgs e)
    {
        switch (handler)
        {
            case EventCallback<MouseEventArgs> c: await c.InvokeAsync(e); break;
            case EventCallback c: await c.InvokeAsync(e); break;
            case Func<MouseEventArgs, Task> f: await f(e); break;
            case Func<Task> f: await f(); break;
            case Action<MouseEventArgs> a: a(e); break;
            case Action a: a(); break;
        }
    }

    protected static string NewId() => "b" + Guid.NewGuid().ToString("N").Substring(0, 10);
}

/// <summary>A component that is one element with classes around its child content.</summary>
public abstract class ElementComponent : BaseComponent
{
    protected virtual string Tag => "div";
    protected abstract string OwnClasses { get; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, Tag);
        AddRootAttributes(b, 1, OwnClasses);
        b.AddContent(4, ChildContent);
        b.CloseElement();
    }
}

/// <summary>Text to typed value and back, for the inputs.</summary>
internal static class ValueConvert
{
    public static bool TryParse<T>(string text, CultureInfo culture, out T value)
    {
        value = default;
        var type = typeof(T);
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (string.IsNullOrWhiteSpace(text))
            return true; // empty input: null for nullable types, the default otherwise
        try
        {
            object o;
            if (target == typeof(string) || target == typeof(object)) o = text;
            else if (target.IsEnum) o = Enum.Parse(target, text, true);
            else if (target == typeof(DateTime)) o = DateTime.Parse(text, culture);
            else if (target == typeof(DateTimeOffset)) o = DateTimeOffset.Parse(text, culture);
            else if (target == typeof(Guid)) o = Guid.Parse(text);
            else if (target == typeof(bool)) o = bool.Parse(text);
            else o = Convert.ChangeType(text, target, culture);
            value = (T)o;
            return true;
        }
        catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
        {
            return false;
        }
    }

    public static string Format(object value, CultureInfo culture = null) => value switch
    {
        null => "",
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, culture ?? CultureInfo.InvariantCulture),
        _ => value.ToString()
    };
}
