// Stand-in for Blazorise.RichTextEdit: RichTextEdit as a textarea of HTML with a toolbar that wraps the selection in tags (blazorise.js).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Blazorise.RichTextEdit;

public enum RichTextEditAction { Bold, Italic, Size, List }

public class RichTextEdit : BaseComponent
{
    /// <summary>Raised after every edit; read the content with GetHtmlAsync.</summary>
    [Parameter] public EventCallback ContentChanged { get; set; }
    [Parameter] public RenderFragment Toolbar { get; set; }
    /// <summary>Accepted as callers pass it; the textarea's content comes from SetHtmlAsync and from typing.</summary>
    [Parameter] public RenderFragment Editor { get; set; }
    [Inject] private IJSRuntime js { get; set; }

    private readonly string id = NewId();
    private string html = "";

    public Task<string> GetHtmlAsync() => Task.FromResult(html);

    public Task SetHtmlAsync(string value)
    {
        html = value ?? "";
        return InvokeAsync(StateHasChanged);
    }

    private async Task onInput(ChangeEventArgs e)
    {
        html = e.Value?.ToString() ?? "";
        await ContentChanged.InvokeAsync();
    }

    /// <summary>Applies a toolbar action to the selected text.</summary>
    internal async Task ApplyAsync(RichTextEditAction? action, string value)
    {
        var (before, after) = action switch
        {
            RichTextEditAction.Bold => ("<strong>", "</strong>"),
            RichTextEditAction.Italic => ("<em>", "</em>"),
            RichTextEditAction.List when value == "ordered" => ("<ol><li>", "</li></ol>"),
            RichTextEditAction.List => ("<ul><li>", "</li></ul>"),
            RichTextEditAction.Size when !string.IsNullOrEmpty(value) => ($"<span class=\"ql-size-{value}\">", "</span>"),
            _ => (null, null)
        };
        if (before == null) return;
        html = await js.InvokeAsync<string>("blazorise.richTextEdit.wrap", id, before, after);
        StateHasChanged();
        await ContentChanged.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, "b-rich-text-edit");
        b.OpenComponent<CascadingValue<RichTextEdit>>(4);
        b.AddComponentParameter(5, "Value", this);
        b.AddComponentParameter(6, "IsFixed", true);
        b.AddComponentParameter(7, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenElement(8, "div");
            c.AddAttribute(9, "class", "btn-toolbar mb-1");
            c.AddAttribute(10, "role", "toolbar");
            c.AddContent(11, Toolbar);
            c.CloseElement();
        }));
        b.CloseComponent();
        // This edits raw HTML in a textarea, so users see the tags. Blazorise edits formatted text
        // in a Quill editor.
        b.OpenElement(12, "textarea");
        b.AddAttribute(13, "id", id);
        b.AddAttribute(14, "class", "form-control");
        b.AddAttribute(15, "rows", "10");
        b.AddAttribute(16, "value", html);
        b.AddAttribute(17, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, onInput));
        b.CloseElement();
        b.CloseElement();
    }
}

public class RichTextEditToolbarGroup : BaseComponent
{
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "role", "group");
        AddRootAttributes(b, 2, "btn-group mr-2");
        b.AddContent(5, ChildContent);
        b.CloseElement();
    }
}

public class RichTextEditToolbarButton : BaseComponent
{
    [Parameter] public RichTextEditAction? Action { get; set; }
    [Parameter] public string Value { get; set; }
    [CascadingParameter] public RichTextEdit Editor { get; set; }

    private string label => Action switch
    {
        RichTextEditAction.Bold => "<b>B</b>",
        RichTextEditAction.Italic => "<i>I</i>",
        RichTextEditAction.List when Value == "ordered" => "<i class=\"fas fa-list-ol\"></i>",
        RichTextEditAction.List => "<i class=\"fas fa-list-ul\"></i>",
        _ => Value
    };

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "title", Value == null ? Action?.ToString() : $"{Action} {Value}");
        AddRootAttributes(b, 3, "btn btn-light btn-sm");
        b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Editor?.ApplyAsync(Action, Value) ?? Task.CompletedTask));
        if (ChildContent != null) b.AddContent(7, ChildContent);
        else b.AddMarkupContent(8, label);
        b.CloseElement();
    }
}

public class RichTextEditToolbarSelect : BaseComponent
{
    [Parameter] public RichTextEditAction? Action { get; set; }
    [CascadingParameter] public RichTextEdit Editor { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "select");
        b.AddAttribute(1, "title", Action?.ToString());
        AddRootAttributes(b, 2, "custom-select custom-select-sm w-auto");
        b.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Editor?.ApplyAsync(Action, e.Value?.ToString()) ?? Task.CompletedTask));
        b.AddContent(6, ChildContent);
        b.CloseElement();
    }
}

public class RichTextEditToolbarSelectItem : BaseComponent
{
    [Parameter] public string Value { get; set; }
    [Parameter] public bool Selected { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "option");
        b.AddAttribute(1, "value", Value ?? "");
        b.AddAttribute(2, "selected", Selected);
        AddRootAttributes(b, 3, null);
        if (ChildContent != null) b.AddContent(6, ChildContent);
        else b.AddContent(7, Value ?? "normal");
        b.CloseElement();
    }
}
