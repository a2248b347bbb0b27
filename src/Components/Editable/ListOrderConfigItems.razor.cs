/*
 * Edits the sort orders of a module content config as rows, each with a property chooser and an
 * ascending/descending select. SetParametersAsync casts the target to IModuleContentConfig, gives
 * it an empty Orders list if it has none, and copies each entry into a private working list. Row
 * edits change only these copies, and each edit pushes the whole list through setValue. The same
 * method walks the control parameter's config type chain to its first generic type and collects
 * the property names of that type's first type argument. Rows offer those names in a select, or a
 * free text box when none were found.
 */
using Blazorise;
using Elvavex.Web.Components;
using Elvavex.Web.Services;
using Elvavex.WebModules.Configs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Editable
{
    [EditableControl(ControlType = "ListOrderConfigItems")]
    public class ListOrderConfigItemsEditor : EditableComponentBase
    {
        /// <summary>
        /// Sorted property names offered in each row. It stays null when no generic type is found,
        /// and that sends rows to the text box path.
        /// </summary>
        List<string> properties = null;
        private IModuleContentConfig config;
        /// <summary>
        /// Working copy of the target's orders, rebuilt on every parameter set and bound to the
        /// list editor.
        /// </summary>
        ListOrderConfigItems orders;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The list editor gets the working copy and renders each row through itemContent. Its
            // OnChanged goes to the no-argument setValue, which pushes the whole list.
            builder.OpenComponent<ListItemsEditorBase<ListOrderConfigItem>>(0);
            builder.AddComponentParameter(1, "Target", (List<ListOrderConfigItem>)orders);
            builder.AddComponentParameter(2, "OnChanged", EventCallback.Factory.Create(this, new Func<Task>(setValue)));
            builder.AddAttribute(3, "ItemContent", new RenderFragment<ListOrderConfigItem>(itemContent));
            builder.CloseComponent();
        }

        RenderFragment itemContent(ListOrderConfigItem context) => builder =>
        {
            // The Any() check also sends an empty name list to the text box, so a select with no
            // options is never rendered.
            if (properties != null && properties.Any())
            {
                builder.OpenComponent<Select<string>>(4);
                builder.AddComponentParameter(5, "SelectedValue", context.Property);
                // A change writes into this row's item and pushes the whole working list.
                builder.AddComponentParameter(6, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, v => updateProperty(context, v)));
                builder.AddComponentParameter(7, "Class", "mr-2");
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(optionsBuilder =>
                {
                    foreach (var p in properties)
                    {
                        optionsBuilder.OpenComponent<SelectItem<string>>(9);
                        optionsBuilder.AddComponentParameter(10, "Value", p);
                        optionsBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(12, p)));
                        optionsBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<TextEdit>(13);
                builder.AddComponentParameter(14, "Text", context.Property);
                builder.AddComponentParameter(15, "TextChanged", EventCallback.Factory.Create<string>(this, v => updateProperty(context, v)));
                builder.AddComponentParameter(16, "Class", "mr-2");
                builder.CloseComponent();
            }

            // The direction select has two fixed options, true first and false second. The row's
            // Ascending value picks the selected one.
            builder.OpenComponent<Select<bool>>(17);
            builder.AddComponentParameter(18, "SelectedValue", context.Ascending);
            builder.AddComponentParameter(19, "Class", "mr-2");
            builder.AddComponentParameter(20, "SelectedValueChanged", EventCallback.Factory.Create<bool>(this, v => updateAscending(context, v)));
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                optionsBuilder.OpenComponent<SelectItem<bool>>(22);
                optionsBuilder.AddComponentParameter(23, "Value", true);
                optionsBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(25, "Vzestupně")));
                optionsBuilder.CloseComponent();

                optionsBuilder.OpenComponent<SelectItem<bool>>(27);
                optionsBuilder.AddComponentParameter(28, "Value", false);
                optionsBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(30, "Sestupne")));
                optionsBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        };

        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);
            config = (IModuleContentConfig)Target;
            // A missing Orders list is replaced on the target itself, so the copy loop below never
            // iterates null.
            if (config.Orders == null) config.Orders = new ListOrderConfigItems();
            // New items are built here rather than reusing the target's, so updateProperty and
            // updateAscending mutate only the copies.
            orders = new ListOrderConfigItems();
            foreach (var item in config.Orders)
                orders.Add(new ListOrderConfigItem { Property = item.Property, Ascending = item.Ascending });

            // These casts throw InvalidCastException when the control parameter or the target has
            // another type.
            var cfg = (ListOrderConfigItemEditParam)ControlParam;
            var type = cfg.ModuleContentConfig.GetType();
            // Suppose the config's runtime type derives from Base<Item>. The loop steps up to
            // Base<Item>, takes Item, and lists its public property names sorted, for example Id,
            // Name, Title. If no type in the chain is generic, the loop ends at null and
            // properties keeps its earlier value.
            while (type != null)
            {
                if (type.IsGenericType)
                {
                    type = type.GetGenericArguments().First();
                    properties = type.GetProperties().OrderBy(it => it.Name).Select(it => it.Name).ToList();
                    break;
                }
                type = type.BaseType;
            }

        }
        /// <summary>
        /// Adapter for OnChanged, which takes a Func&lt;Task&gt;. It hands the working list to the
        /// base setValue.
        /// </summary>
        async Task setValue()
        {
            await this.setValue(orders);
        }
        /// <summary>
        /// The item is an element of orders, so after the in-place change the pushed list already
        /// holds the new value.
        /// </summary>
        protected Task updateProperty(ListOrderConfigItem item, string value)
        {
            item.Property = value;
            return setValue(orders);
        }
        protected Task updateAscending(ListOrderConfigItem item, bool value)
        {
            item.Ascending = value;
            return setValue(orders);
        }

        protected override T getNonFieldValue<T>()
        {
            throw new NotImplementedException();
        }

        protected override void setNonFieldValue(object value)
        {
            throw new NotImplementedException();
        }
    }
}
