/*
 * Renders one navigation entry as a Blazorise bar item, built by hand in BuildRenderTree from the
 * NavItem parameter. An item with children becomes a dropdown whose toggle shows the item's title
 * and whose menu holds one link per child. An item without children becomes a single link with an
 * optional icon. Every rendered entry carries the CSS class "item-key-" followed by its key.
 */
using Blazorise;
using Elvavex.SysAdmin.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;

namespace Elvavex.BlazorAdmin.Components
{

    public class DevBarItem : ComponentBase
    {
        /// <summary>
        /// Must be set before rendering: BuildRenderTree reads Item.Items with no null check, so a
        /// null Item or a null Items collection throws.
        /// </summary>
        [Parameter]
        public NavItem Item { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Any child at all picks the dropdown form, and then the parent's own PageUrl and
            // IconClass are not used. An empty Items collection falls through to the plain link.
            if (Item.Items.Any())
            {
                builder.OpenComponent<BarItem>(0);
                // In the dropdown form the key class sits on the outer BarItem; in the plain form
                // it sits on the inner BarLink instead.
                builder.AddComponentParameter(1, "Class", "item-key-" + Item.Key);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<BarDropdown>(3);
                    itemBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(dropdownBuilder =>
                    {
                        dropdownBuilder.OpenComponent<BarDropdownToggle>(5);
                        dropdownBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(toggleBuilder =>
                        {
                            toggleBuilder.AddContent(7, Item.Title);
                        }));
                        dropdownBuilder.CloseComponent();

                        dropdownBuilder.OpenComponent<BarDropdownMenu>(9);
                        dropdownBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(menuBuilder =>
                        {
                            // Only one level is rendered: children show their Title and PageUrl,
                            // and their own Items are not read. Every child reuses sequence
                            // numbers 11 to 15, so children are matched by position between
                            // renders.
                            foreach (var child in Item.Items)
                            {
                                menuBuilder.OpenComponent<BarDropdownItem>(11);
                                menuBuilder.AddComponentParameter(12, "Class", "item-key-" + child.Key);
                                menuBuilder.AddComponentParameter(13, "To", child.PageUrl);
                                menuBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(childBuilder =>
                                {
                                    childBuilder.AddContent(15, child.Title);
                                }));
                                menuBuilder.CloseComponent();
                            }
                        }));
                        dropdownBuilder.CloseComponent();
                    }));
                    itemBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<BarItem>(16);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<BarLink>(18);
                    itemBuilder.AddComponentParameter(19, "Class", "item-key-" + Item.Key);
                    itemBuilder.AddComponentParameter(20, "To", Item.PageUrl);
                    itemBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(linkBuilder =>
                    {
                        // A null IconClass skips the icon, but an empty string still renders an
                        // Icon component with an empty Name.
                        if (Item.IconClass != null)
                        {
                            linkBuilder.OpenComponent<Icon>(22);
                            linkBuilder.AddComponentParameter(23, "Name", Item.IconClass);
                            linkBuilder.CloseComponent();
                        }
                        linkBuilder.AddContent(24, Item.Title);
                    }));
                    itemBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }
    }
}
