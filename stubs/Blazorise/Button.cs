// Stand-in for Blazorise: Button and CloseButton (Bootstrap buttons raising Clicked and any onclick passed as an attribute).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise;

/// <summary>
/// Blazorise's Button also has parameters such as Outline, Block and Loading; this stub has none of
/// them.
/// </summary>
public class Button : BaseComponent
{
    [Parameter] public EventCallback Clicked { get; set; }
    [Parameter] public Color Color { get; set; }
    [Parameter] public Size Size { get; set; }
    [Parameter] public ButtonType Type { get; set; }
    [Parameter] public bool Disabled { get; set; }

    private async Task onClick(MouseEventArgs e)
    {
        await Clicked.InvokeAsync();
        await InvokeHandlerAsync(GetAttribute("onclick"), e);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", Type == ButtonType.Submit ? "submit" : "button");
        AddRootAttributes(b, 2, Classes("btn", Color.Name() is string c ? "btn-" + c : null, Size == Size.Small ? "btn-sm" : null), "onclick");
        b.AddAttribute(5, "disabled", Disabled);
        if (Clicked.HasDelegate || GetAttribute("onclick") != null)
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        b.AddContent(7, ChildContent);
        b.CloseElement();
    }
}

public class CloseButton : BaseComponent
{
    [Parameter] public EventCallback Clicked { get; set; }

    private async Task onClick(MouseEventArgs e)
    {
        await Clicked.InvokeAsync();
        await InvokeHandlerAsync(GetAttribute("onclick"), e);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "aria-label", "Close");
        AddRootAttributes(b, 3, "close", "onclick");
        b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        if (ChildContent != null) b.AddContent(7, ChildContent);
        else b.AddMarkupContent(8, "<span aria-hidden=\"true\">&times;</span>");
        b.CloseElement();
    }
}
