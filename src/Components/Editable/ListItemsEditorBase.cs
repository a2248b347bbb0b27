/*
 * Renders a generic list editor. Each entry of Target is drawn with ItemContent next to a remove
 * icon, and one add icon follows the list. Both icons change Target in place and then raise
 * OnChanged, so the owner learns of every edit without receiving a new list. New entries come from
 * OnNewItem, or from the parameterless constructor when OnNewItem is not set.
 */
using Blazorise;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Editable
{

    /// <summary>
    /// The new() constraint is what lets newItem fall back to new TItem().
    /// </summary>
    public class ListItemsEditorBase<TItem> : ComponentBase
        where TItem : new()
    {
        /// <summary>
        /// Mutated in place by addItem and removeItem; a null list renders nothing at all.
        /// </summary>
        [Parameter] public List<TItem> Target { get; set; }
        /// <summary>
        /// Invoked once per entry, so it must be set whenever Target has items.
        /// </summary>
        [Parameter] public RenderFragment<TItem> ItemContent { get; set; }
        /// <summary>
        /// Funkce vrací nový objekt typu Item. 
        /// Pokud je parametr OnNewItem prázdný, použije se parameterlessConstructor
        /// </summary>
        [Parameter] public Func<TItem> OnNewItem { get; set; }
        [Parameter] public EventCallback OnChanged { get; set; }

        protected virtual TItem newItem()
        {
            return OnNewItem != null ? OnNewItem.Invoke() : new TItem();
        }

        protected virtual Task removeItem(TItem item)
        {
            // List.Remove drops only the first entry equal to item, so with duplicate values a
            // single click removes one of them.
            Target.Remove(item);
            return OnChanged.InvokeAsync();
        }

        protected virtual Task addItem()
        {
            // The new entry is appended at the end, and the rebuilt list shows it last.
            Target.Add(newItem());
            return OnChanged.InvokeAsync();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (Target != null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "custom-edit-listOrderConfigItem");

                foreach(var item in Target)
                {
                    __builder.OpenElement(2, "div");
                    __builder.AddAttribute(3, "class", "d-flex flex-row mb-2");
                    __builder.AddContent(4, ItemContent.Invoke(item));
                    __builder.AddMarkupContent(5, "\r\n\r\n                ");
                    __builder.OpenComponent<Button>(6);
                    __builder.AddAttribute(7, "ChildContent", (RenderFragment)((__builder2) => {
                        __builder2.OpenComponent<Icon>(8);
                        __builder2.AddComponentParameter(9, "Name", (IconName)171);
                        // Each click handler captures its own loop item, so every remove icon
                        // removes the entry it was drawn beside.
                        __builder2.AddComponentParameter(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => removeItem(item)));
                        __builder2.CloseComponent();
                    }));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }

                __builder.OpenComponent<Button>(11);
                __builder.AddAttribute(12, "ChildContent", (RenderFragment)((__builder2) => {
                    __builder2.OpenComponent<Icon>(13);
                    __builder2.AddComponentParameter(14, "Name", (IconName)197);
                    // The add icon appears even when Target is empty, which is how the first entry
                    // gets created.
                    __builder2.AddComponentParameter(15, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, addItem));
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }
    }
}
