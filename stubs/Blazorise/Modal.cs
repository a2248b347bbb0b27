// Stand-in for Blazorise: Modal and its parts, a Bootstrap modal shown by rendering it with d-block/show and a backdrop (no JS).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public class ModalClosingEventArgs : EventArgs
{
    /// <summary>Set to true to keep the modal open.</summary>
    public bool Cancel { get; set; }
}

public class Modal : BaseComponent
{
    [Parameter] public bool Visible { get; set; }
    /// <summary>Called before the modal hides through <see cref="Hide"/>; may cancel.</summary>
    [Parameter] public Action<ModalClosingEventArgs> Closing { get; set; }

    private bool visible;
    private bool lastVisibleParameter;

    public bool IsVisible => visible;

    protected override void OnParametersSet()
    {
        // Only a change of the Visible parameter overrides a state set through Show()/Hide().
        if (Visible != lastVisibleParameter)
        {
            visible = Visible;
            lastVisibleParameter = Visible;
        }
    }

    public Task Show()
    {
        visible = true;
        return InvokeAsync(StateHasChanged);
    }

    public Task Hide()
    {
        var args = new ModalClosingEventArgs();
        Closing?.Invoke(args);
        if (args.Cancel) return Task.CompletedTask;
        visible = false;
        return InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!visible) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "tabindex", "-1");
        b.AddAttribute(2, "role", "dialog");
        b.AddAttribute(3, "aria-modal", "true");
        AddRootAttributes(b, 4, "modal fade show d-block");
        b.AddContent(7, ChildContent);
        b.CloseElement();
        // Clicking the backdrop or pressing Escape does nothing in this stub; Hide is the only way
        // to close it and to reach Closing. Blazorise's Modal, by contrast, closes on both by
        // default and reports why through its closing event arguments.
        b.AddMarkupContent(8, "<div class=\"modal-backdrop fade show\"></div>");
    }
}

public class ModalContent : BaseComponent
{
    [Parameter] public ModalSize Size { get; set; }
    [Parameter] public bool Centered { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", Classes("modal-dialog", Centered ? "modal-dialog-centered" : null, Size == ModalSize.ExtraLarge ? "modal-xl" : null));
        b.AddAttribute(2, "role", "document");
        b.OpenElement(3, "div");
        AddRootAttributes(b, 4, "modal-content");
        b.AddContent(7, ChildContent);
        b.CloseElement();
        b.CloseElement();
    }
}

public class ModalHeader : ElementComponent { protected override string OwnClasses => "modal-header"; }
public class ModalTitle : ElementComponent { protected override string Tag => "h5"; protected override string OwnClasses => "modal-title"; }
public class ModalBody : ElementComponent { protected override string OwnClasses => "modal-body"; }
public class ModalFooter : ElementComponent { protected override string OwnClasses => "modal-footer"; }
