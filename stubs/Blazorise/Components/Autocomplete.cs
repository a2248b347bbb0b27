// Stand-in for Blazorise.Components: Autocomplete, a text input that offers matching items of Data and raises the chosen item's value.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise.Components;

public enum AutocompleteFilter { StartsWith, Contains }

public class Autocomplete<TItem, TValue> : BaseComponent
{
    [Parameter] public IEnumerable<TItem> Data { get; set; }
    [Parameter] public Func<TItem, string> TextField { get; set; }
    [Parameter] public Func<TItem, TValue> ValueField { get; set; }
    [Parameter] public TValue SelectedValue { get; set; }
    [Parameter] public EventCallback<TValue> SelectedValueChanged { get; set; }
    /// <summary>Raised with the typed text before the items are filtered, so the caller can load Data for it.</summary>
    [Parameter] public EventCallback<string> SearchChanged { get; set; }
    [Parameter] public AutocompleteFilter Filter { get; set; } = AutocompleteFilter.StartsWith;
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public bool Disabled { get; set; }

    private string search = "";
    private bool open;

    public string CurrentSearch => search;

    private string text(TItem item) => TextField?.Invoke(item) ?? item?.ToString() ?? "";

    /// <summary>
    /// There is no keyboard handling, so items can only be chosen with the mouse, whereas
    /// Blazorise's Autocomplete also moves through the list with the arrow keys and Enter.
    /// </summary>
    private IEnumerable<TItem> filtered => string.IsNullOrEmpty(search) || Data == null
        ? Enumerable.Empty<TItem>()
        : Data.Where(i => Filter == AutocompleteFilter.Contains
            ? text(i).Contains(search, StringComparison.CurrentCultureIgnoreCase)
            : text(i).StartsWith(search, StringComparison.CurrentCultureIgnoreCase));

    private async Task onInput(ChangeEventArgs e)
    {
        search = e.Value?.ToString() ?? "";
        open = true;
        await SearchChanged.InvokeAsync(search);
    }

    private async Task choose(TItem item)
    {
        search = text(item);
        open = false;
        var value = ValueField != null ? ValueField(item) : (TValue)(object)item;
        await SelectedValueChanged.InvokeAsync(value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, Classes("b-autocomplete dropdown", open ? "show" : null));
        b.OpenElement(4, "input");
        b.AddAttribute(5, "type", "text");
        b.AddAttribute(6, "class", "form-control");
        b.AddAttribute(7, "autocomplete", "off");
        b.AddAttribute(8, "placeholder", Placeholder);
        b.AddAttribute(9, "disabled", Disabled);
        // The box shows only text typed or chosen here; unlike Blazorise, a SelectedValue set from
        // outside does not put its item's text into it.
        b.AddAttribute(10, "value", search);
        b.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, onInput));
        b.AddAttribute(12, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => open = false));
        b.CloseElement();
        var items = open ? filtered.ToList() : new List<TItem>();
        if (items.Count > 0)
        {
            b.OpenElement(13, "div");
            b.AddAttribute(14, "class", "dropdown-menu show");
            foreach (var item in items)
            {
                b.OpenElement(15, "div");
                var selected = ValueField != null && EqualityComparer<TValue>.Default.Equals(ValueField(item), SelectedValue);
                b.AddAttribute(16, "class", Classes("dropdown-item", selected ? "active" : null));
                b.AddAttribute(17, "role", "option");
                // mousedown comes before the input's blur, which closes the list.
                b.AddAttribute(18, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => choose(item)));
                b.AddContent(19, text(item));
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }
}
