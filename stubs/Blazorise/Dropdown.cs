// Stand-in for Blazorise: Dropdown and its parts (the toggle opens the menu on click; an item click or a click outside closes it).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise;

public class Dropdown : BaseComponent
{
    [Parameter] public Direction Direction { get; set; }

    public bool IsOpen { get; private set; }

    public void Toggle() { IsOpen = !IsOpen; StateHasChanged(); }
    /// <summary>
    /// Blazorise's Dropdown names this method Hide; this stub has Close instead.
    /// </summary>
    public void Close() { if (!IsOpen) return; IsOpen = false; StateHasChanged(); }

    protected virtual string OwnClasses => Classes(Direction == Direction.Up ? "dropup" : "dropdown", "btn-group", IsOpen ? "show" : null);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, OwnClasses);
        // Clicks inside the dropdown stay in it (e.g. a dropdown inside a clickable tree node).
        b.AddEventStopPropagationAttribute(4, "onclick", true);
        if (IsOpen)
        {
            // Transparent layer under the menu: a click anywhere else closes it.
            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "b-dropdown-backdrop");
            b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            b.CloseElement();
        }
        b.OpenComponent<CascadingValue<Dropdown>>(8);
        b.AddComponentParameter(9, "Value", this);
        b.AddComponentParameter(10, "ChildContent", ChildContent);
        b.CloseComponent();
        b.CloseElement();
    }
}

public class DropdownToggle : BaseComponent
{
    [Parameter] public Color Color { get; set; }
    [Parameter] public bool Split { get; set; }
    [CascadingParameter] public Dropdown ParentDropdown { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "aria-haspopup", "true");
        b.AddAttribute(3, "aria-expanded", ParentDropdown?.IsOpen == true ? "true" : "false");
        AddRootAttributes(b, 4, Classes("btn", Color.Name() is string c ? "btn-" + c : null, "dropdown-toggle", Split ? "dropdown-toggle-split" : null));
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ParentDropdown?.Toggle()));
        if (ChildContent != null) b.AddContent(8, ChildContent);
        else b.AddMarkupContent(9, "<span class=\"sr-only\">Toggle Dropdown</span>");
        b.CloseElement();
    }
}

public class DropdownMenu : BaseComponent
{
    [CascadingParameter] public Dropdown ParentDropdown { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, Classes("dropdown-menu", ParentDropdown?.IsOpen == true ? "show" : null));
        b.AddContent(4, ChildContent);
        b.CloseElement();
    }
}

public class DropdownItem : BaseComponent
{
    [Parameter] public EventCallback<object> Clicked { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [CascadingParameter] public Dropdown ParentDropdown { get; set; }

    private async Task onClick(MouseEventArgs e)
    {
        if (Disabled) return;
        ParentDropdown?.Close();
        // This stub always passes null, while Blazorise's DropdownItem passes its Value parameter,
        // which this stub lacks.
        await Clicked.InvokeAsync(null);
        await InvokeHandlerAsync(GetAttribute("onclick"), e);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "role", "menuitem");
        AddRootAttributes(b, 2, Classes("dropdown-item", Disabled ? "disabled" : null), "onclick");
        b.AddAttribute(5, "aria-disabled", Disabled ? "true" : "false");
        b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddContent(7, ChildContent);
        b.CloseElement();
    }
}

public class DropdownDivider : BaseComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, "dropdown-divider");
        b.CloseElement();
    }
}
