/*
 * Wraps child content in a span that works as an HTML drag-and-drop target. Drops are marked as
 * allowed only when the drag service's current Key is one of AllowedKeys. On drop, the event and
 * this component are passed to OnDrop.
 */
using Elvavex.BlazorAdmin.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.BlazorAdmin.Components.Front
{
    public class DropTarget : ComponentBase
    {
        [Inject] IDragDropService dragService { get; set; } = null!;
        [Parameter] public string? Title { get; set; }
        [Parameter] public string[]? AllowedKeys { get; set; }
        [Parameter] public object? DropData { get; set; }
        [Parameter] public Action<DropTarget,DragEventArgs>? OnDrop { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        private string dropClass = "";

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "drop-area " + dropClass + " " + (canDrop() ? "drop-available" : ""));
            __builder.AddAttribute<DragEventArgs>(2, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, dropEvent));
            __builder.AddAttribute<DragEventArgs>(3, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, dragEnter));
            __builder.AddAttribute(4, "title", Title);
            // This is a client-side script string, not a .NET handler. The browser fires drop only
            // when the default dragover action is prevented.
            __builder.AddAttribute(5, "ondragover", "event.preventDefault();");
            __builder.AddContent(6, ChildContent);
            __builder.CloseElement();
        }

        void dropEvent(DragEventArgs e)
        {
            // OnDrop is called whether or not canDrop holds, so the handler has to check for
            // itself.
            if (OnDrop != null)
                OnDrop(this, e);
        }
        void dragEnter()
        {
            // The class is set when the drag enters. Nothing here resets it when the drag leaves
            // or the item is dropped.
            dropClass = canDrop() ? "can-drop" : "no-drop";
        }
        bool canDrop()
        {
            // A null AllowedKeys means no drop is available. Because this runs during render,
            // drop-available reflects the Key at the last render.
            return AllowedKeys?.Any(it => it == dragService.Key) == true;
        }
    }
}
