/*
 * Renders one dynamic page item in edit mode: an add button that inserts a new item before this
 * one, an edit button if the item's service allows editing, a remove button, and the content the
 * item's service renders. Each action opens a modal through the modal service. When the user
 * confirms, the code gets the current page with AsActual, changes its DynamicItems, saves the page
 * and calls the blazorAdmin.reloadPage script so the browser shows the saved state. The item
 * service comes from the parameters or is found by the item's TypeName in SetParametersAsync,
 * which also builds the rendered content once per parameter update.
 */
using System.Security.Principal;
using Blazorise;
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Services.DynamicPage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Elvavex.BlazorAdmin.Components.Front
{
    public class DevPageItemEditor : ComponentBase
    {
        [Inject] private IJSRuntime jsRuntime { get; set; } = null!;
        [Inject] private Elvavex.Web.IModalService modalService { get; set; } = null!;
        [Parameter] public Elvavex.Web.Models.Page Page { get; set; } = null!;
        [Parameter] public DynamicPageItem PageItem { get; set; } = null!;
        [Parameter] public IPageItemService ItemService { get; set; } = null!;

        private RenderFragment serviceContent;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "add-line");
            __builder.AddAttribute(2, "title", "Přidat prvek stránky");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "add-line-icon");
            __builder.AddAttribute(5, "title", "Přidat prvek stránky");
            // The add button is rendered even when PageItem is null, so an editor with no item can
            // still append to the page.
            __builder.AddAttribute<MouseEventArgs>(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await this.addClick()));
            __builder.AddContent(7, "+");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n\r\n\r\n\r\n");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "page-item");
            // A null ItemService makes the comparison false, so there is no edit button without a
            // service.
            if( PageItem != null && ItemService?.IsEditable(PageItem) == true)
            {
                __builder.OpenComponent<Button>(11);
                __builder.AddComponentParameter(12, "Class", "edit-btn");
                __builder.AddComponentParameter(13, "Clicked", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, this.doEdit)));
                __builder.AddAttribute(14, "ChildContent", (RenderFragment) (__builder2 => __builder2.AddMarkupContent(15, "<i class=\"material-icons\">edit</i>")));
                __builder.CloseComponent();
            }
            // A null item and the item with UUID "Empty" get no remove button, and addClick treats
            // both the same way.
            if (PageItem != null && PageItem.UUID != "Empty")
            {
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "remove-line-icon");
                __builder.AddAttribute(18, "title", "Odebrat prvek stránky");
                __builder.AddAttribute<MouseEventArgs>(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await this.removeClick()));
                __builder.AddContent(20, "-");
                __builder.CloseElement();
            }

            // serviceContent is only rebuilt in SetParametersAsync, so a re-render caused by an
            // event shows the same fragment; null renders nothing.
            __builder.AddContent(21, serviceContent);
            __builder.CloseElement();
        }

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            // Parameters are assigned first, so the checks below see the new PageItem and
            // ItemService.
            await base.SetParametersAsync(parameters);
            // A service looked up for an earlier item is looked up again for the current one.
            if (PageItem != null && (ItemService == null || !parameters.TryGetValue<IPageItemService>(nameof(ItemService), out _)))
                ItemService = Environment.GetService<IPageItemKeyService>(PageItem.TypeName);

            // Without an item and a service there is no content to show.
            serviceContent = ItemService?.RenderComponent()();
        }

        protected async Task doEdit()
        {
            // The item is looked up by UUID in the current page rather than edited through
            // PageItem, so the change is made on the object that gets saved.
            var actPage = Page.AsActual<Elvavex.Web.Models.Page>();
            var item = actPage.DynamicItems.FirstOrDefault(it => it.UUID == PageItem.UUID);
            await modalService.EditableAsync<DynamicPageItem>("Upravit obsah stránky", "", 
                new EditableContext(item!), async (b, result) =>
                {
                    if (b)
                    {
                        actPage.Save<Page>();
                        await jsRuntime.InvokeVoidAsync("blazorAdmin.reloadPage");
                    }

                    // The callback returns true both when the dialog is confirmed and when it is
                    // not; the page is saved and reloaded only on confirm.
                    return true;
                });
        }
        protected async Task addClick()
        {
            await modalService.EditableAsync<DynamicPageItem>("Nový obsah stránky", "",
                new EditableContext(new DynamicPageItem(){Page = Page},null,true), async (b, item) =>
                {
                    if (b)
                    {
                        var actPage = Page.AsActual<Elvavex.Web.Models.Page>();

                        if (PageItem != null && PageItem.UUID != "Empty")
                        {
                            var pageItem = actPage.DynamicItems.FirstOrDefault(c => c.UUID == PageItem.UUID);
                            // The new item takes this item's Order, and every item at or above it
                            // moves up one. With orders 1, 2, 3 and this item at 2, the new item
                            // gets 2 and the old 2 and 3 become 3 and 4.
                            item.Order = pageItem.Order;
                            foreach (var it in actPage.DynamicItems.Where(d => d.Order >= pageItem.Order))
                            {
                                it.Order++;
                            }
                        }
                        else
                        {
                            // The new item is appended after the last item in list order, or gets
                            // Order 1 if the list is empty.
                            var pageItem = actPage.DynamicItems.LastOrDefault();
                            item.Order = pageItem != null ? pageItem.Order + 1 : 1;
                        }

                        var itemService = Environment.GetService<IPageItemKeyService>(item.TypeName);
                        // The service for the chosen TypeName initialises the item before it joins
                        // the page.
                        itemService.Init(actPage, item);
                        actPage.DynamicItems.Add(item);
                        // Sorting keeps the list in Order sequence, which the LastOrDefault above
                        // relies on.
                        actPage.DynamicItems.Sort((x, y) => x.Order.CompareTo(y.Order));
                        actPage.Save<Page>();
                        await jsRuntime.InvokeVoidAsync("blazorAdmin.reloadPage");
                    }

                    return true;
                });
        }
        protected async Task removeClick()
        {
            await modalService.ShowConfirmAsync("Odebrat položku stránky", 
                "Opravdu chcete odebrat tuto položku?", async b =>
            {

                if (b == ModalButtonType.Yes)
                {
                    // The Page parameter is replaced with the current page, so the removal and the
                    // save act on that object.
                    Page = Page.AsActual<Elvavex.Web.Models.Page>();
                    var item = Page.DynamicItems.FirstOrDefault(it => it.UUID == PageItem.UUID);
                    Page.DynamicItems.Remove(item);
                    Page.Save<Page>();
                    await jsRuntime.InvokeVoidAsync("blazorAdmin.reloadPage");
                }

                return true;
            });
        }
    }
}
