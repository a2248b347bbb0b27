// Stand-in for the system's public page template: the page's title and items, its text, a label and, for an admin, the items to drag into a new order.
using Elvavex.BlazorAdmin.Components.Front;
using Elvavex.BlazorAdmin.Services;
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.DynamicPage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

public class FrontContent : ComponentBase
{
    public const string DragKey = "PageItem";

    [Inject] FrontRequestInfoService frontRequestInfoService { get; set; }
    [Inject] FrontHtmlService frontHtmlService { get; set; }
    [Inject] PageItemFactory pageItemFactory { get; set; }
    [Inject] IDragDropService dragService { get; set; }
    [Inject] IJSRuntime jsRuntime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var info = frontRequestInfoService.GetState();
        var page = frontRequestInfoService.GetPage();
        bool isAdmin = info?.IsAdmin == true;
        builder.AddContent(0, pageItemFactory.RenderItems(page, isAdmin));
        builder.OpenElement(1, "section");
        builder.AddAttribute(2, "class", "page-text");
        if (page != null)
        {
            builder.OpenComponent<DevPageHtml>(3);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.OpenElement(4, "footer");
        builder.AddContent(5, frontHtmlService.CustomControl("Label", new { Name = "FooterText", Value = "Elvavex" }));
        builder.OpenComponent<DevLabel>(20);
        builder.AddComponentParameter(21, nameof(DevLabel.Name), "FooterPage");
        builder.AddComponentParameter(22, nameof(DevLabel.FormatingParameters), new { Page = page?.PageTitle, Year = DateTime.Now.Year });
        builder.CloseComponent();
        builder.CloseElement();
        if (isAdmin && page?.DynamicItems.Count > 1)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "page-item-order");
            builder.AddContent(8, "Pořadí (přetáhněte): ");
            foreach (var item in page.DynamicItems.OrderBy(it => it.Order))
            {
                builder.OpenComponent<DropTarget>(9);
                builder.SetKey(item.UUID);
                builder.AddComponentParameter(10, nameof(DropTarget.AllowedKeys), new[] { DragKey });
                builder.AddComponentParameter(11, nameof(DropTarget.DropData), item.UUID);
                builder.AddComponentParameter(12, nameof(DropTarget.Title), "Přesunout sem");
                builder.AddComponentParameter(13, nameof(DropTarget.OnDrop), (Action<DropTarget, DragEventArgs>)((target, e) => _ = moveBefore(target.DropData as string)));
                builder.AddComponentParameter(14, nameof(DropTarget.ChildContent), (RenderFragment)(b =>
                {
                    b.OpenElement(15, "span");
                    b.AddAttribute(16, "class", "badge badge-secondary mr-1");
                    b.AddAttribute(17, "draggable", "true");
                    b.AddAttribute(18, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => dragService.StartDrag(item.UUID, DragKey)));
                    b.AddContent(19, string.IsNullOrEmpty(item.Title) ? item.TypeName : item.Title);
                    b.CloseElement();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
    }

    /// <summary>The dragged item takes the place of the item it was dropped on; the page is saved and shown again.</summary>
    private async Task moveBefore(string targetUUID)
    {
        string draggedUUID = dragService.Key == DragKey ? dragService.GetDragData<string>() : null;
        dragService.StopDrag();
        var page = frontRequestInfoService.GetPage()?.AsActual<Page>();
        var dragged = page?.DynamicItems.FirstOrDefault(it => it.UUID == draggedUUID);
        var target = page?.DynamicItems.FirstOrDefault(it => it.UUID == targetUUID);
        if (dragged == null || target == null || dragged == target) return;
        foreach (var it in page.DynamicItems.Where(it => it != dragged && it.Order >= target.Order)) it.Order++;
        dragged.Order = target.Order - 1;
        page.DynamicItems.Sort((x, y) => x.Order.CompareTo(y.Order));
        page.Save<Page>();
        await jsRuntime.InvokeVoidAsync("blazorAdmin.reloadPage");
    }
}
