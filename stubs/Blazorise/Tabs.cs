// Stand-in for Blazorise: Tabs with Tab headers and TabPanel contents (all panels rendered, only the selected one shown).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise;

public class Tabs : BaseComponent
{
    [Parameter] public string SelectedTab { get; set; }
    [Parameter] public EventCallback<string> SelectedTabChanged { get; set; }
    [Parameter] public RenderFragment Items { get; set; }
    [Parameter] public RenderFragment Content { get; set; }

    private readonly List<string> names = new();
    private string selected;
    private string lastParameter;

    internal void Register(string name) { if (name != null && !names.Contains(name)) names.Add(name); }
    internal void Unregister(string name) => names.Remove(name);

    /// <summary>The selected tab, or the first one when SelectedTab names none of them.</summary>
    internal bool IsSelected(string name)
        => name != null && (names.Contains(selected) ? name == selected : names.FirstOrDefault() == name);

    protected override void OnParametersSet()
    {
        if (SelectedTab != lastParameter) selected = lastParameter = SelectedTab;
    }

    internal async Task SelectAsync(string name)
    {
        selected = name;
        await SelectedTabChanged.InvokeAsync(name);
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, "tabs");
        b.OpenComponent<CascadingValue<Tabs>>(4);
        b.AddComponentParameter(5, "Value", this);
        b.AddComponentParameter(6, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenElement(7, "ul");
            c.AddAttribute(8, "class", "nav nav-tabs");
            c.AddAttribute(9, "role", "tablist");
            c.AddContent(10, Items);
            c.CloseElement();
            c.OpenElement(11, "div");
            c.AddAttribute(12, "class", "tab-content");
            c.AddContent(13, Content);
            c.CloseElement();
        }));
        b.CloseComponent();
        b.CloseElement();
    }
}

public class Tab : BaseComponent, IDisposable
{
    [Parameter] public string Name { get; set; }
    [CascadingParameter] public Tabs ParentTabs { get; set; }

    protected override void OnInitialized() => ParentTabs?.Register(Name);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var active = ParentTabs?.IsSelected(Name) == true;
        b.OpenElement(0, "li");
        AddRootAttributes(b, 1, "nav-item");
        b.OpenElement(4, "a");
        b.AddAttribute(5, "class", Classes("nav-link", active ? "active" : null));
        b.AddAttribute(6, "role", "tab");
        b.AddAttribute(7, "aria-selected", active ? "true" : "false");
        b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ParentTabs?.SelectAsync(Name) ?? Task.CompletedTask));
        b.AddContent(9, ChildContent);
        b.CloseElement();
        b.CloseElement();
    }

    public void Dispose() => ParentTabs?.Unregister(Name);
}

public class TabPanel : BaseComponent
{
    [Parameter] public string Name { get; set; }
    [CascadingParameter] public Tabs ParentTabs { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "role", "tabpanel");
        AddRootAttributes(b, 2, Classes("tab-pane", ParentTabs?.IsSelected(Name) == true ? "active show" : null));
        b.AddContent(5, ChildContent);
        b.CloseElement();
    }
}
