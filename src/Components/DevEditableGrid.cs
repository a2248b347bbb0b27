/*
 * Shows a list of TItem as a table whose columns come from the IEditable's list fields, plus a
 * leading column with a drag icon and a checkbox on each row. OnParametersSet builds a column map
 * keyed by position and calls FullList for the rows only while rows is still null. UpdateList
 * later replaces the rows and redraws. When an Update callback is set, the first data column of
 * each row is a link that opens the modal editor. Confirming that edit passes the item to Update
 * and re-renders the grid.
 */
using Blazorise;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components
{
    public class DevEditableGrid<TItem> : ComponentBase
    {

        protected override void BuildRenderTree( RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "editable-grid");
            // Static background element for the header, placed outside the scrolling container.
            __builder.AddMarkupContent(2, "<div class=\"head-background\"></div>\r\n    ");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "scroll-container");
            __builder.OpenComponent<Blazorise.Table>(5);
            __builder.AddComponentParameter(6, "IsHoverable", true);
            __builder.AddComponentParameter(7, "IsNarrow", true);
            __builder.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<Blazorise.TableHeader>(9);
                __builder2.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<Blazorise.TableRow>(11);
                    __builder3.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<Blazorise.TableHeaderCell>(13);
                        __builder4.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            // Header for the leading selection column that each body row fills
                            // with an icon and a checkbox.
                            __builder5.AddMarkupContent(15, "<div>#</div>");
                        }
                        ));
                        __builder4.CloseComponent();

                        foreach (var f in fields)
                        {
                            __builder4.OpenComponent<Blazorise.TableHeaderCell>(16);
                            __builder4.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                __builder5.OpenElement(18, "div");
                                // Column headings use each field's Title, while the cells below
                                // read values by the field's Name.
                                __builder5.AddContent(19, f.Value.Title);
                                __builder5.CloseElement();
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(20, "\r\n            ");
                __builder2.OpenComponent<Blazorise.TableBody>(21);
                __builder2.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    // Uses whatever list is current: the FullList result from the first parameter
                    // set, or the list given to UpdateList.
                    foreach (var item in rows)
                    {
                        __builder3.OpenComponent<Blazorise.TableRow>(23);
                        __builder3.AddAttribute(24, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {

                            __builder4.OpenComponent<Blazorise.TableRowCell>(25);
                            __builder4.AddComponentParameter(26, "Class", "row-select");
                            __builder4.AddAttribute(27, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                __builder5.AddMarkupContent(28, "<i class=\"fas fa-grip-vertical\"></i>\r\n                            <input type=\"checkbox\">");
                            }
                            ));
                            __builder4.CloseComponent();

                            foreach (var f in fields)
                            {
                                __builder4.OpenComponent<Blazorise.TableRowCell>(29);
                                __builder4.AddAttribute(30, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                                    // Only the column at position 0 becomes a link, and only when
                                    // Update is set. With list fields Name and Price, only Name
                                    // can be clicked.
                                    if (f.Key == 0 && Update != null)
                                    {
                                        __builder5.OpenElement(31, "a");
                                        __builder5.AddAttribute(32, "href", "javascript: void(0);");
                                        __builder5.AddAttribute(33, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => editRow(item)));
                                        // The cell value is read by reflection using the field's
                                        // property name, and the same value is shown whether or
                                        // not it is a link.
                                        __builder5.AddContent(34, ReflectionHelper.GetPropertyValue<TItem, object>(item, f.Value.Name));
                                        __builder5.CloseElement();
                                    }
                                    else
                                    {
                                        __builder5.AddContent(35, ReflectionHelper.GetPropertyValue<TItem, object>(item, f.Value.Name));
                                    }

                                }
                                ));
                                __builder4.CloseComponent();
                            }
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        [Inject]
        Elvavex.Web.IModalService modalService { get; set; } = null!;
        [Parameter]
        public IEditable<TItem> Editable { get; set; }

        [Parameter]
        public Func<IEnumerable<TItem>> FullList { get; set; }
        [Parameter]
        public Action <TItem> Delete { get; set; } = null!;

        [Parameter]
        public Action<TItem, Dictionary<string, object>?>? Update { get; set; }

        [Parameter]
        public Action<TItem, Dictionary<string, object>?>? Create { get; set; }

        protected IEnumerable<TItem> rows = null!;

        protected Dictionary<int, EditableFieldInfo> fields = null!;

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            // The fields are listed against an empty EditableContext with no target, so the
            // columns do not depend on any row. Keys run from 0 by position, which gives the
            // first-column check its meaning.
            fields = Editable.ListFields(new EditableContext()).Select((it, idx) => new { idx = idx, it = it }).ToDictionary(it => it.idx, it => it.it);
            // FullList is called only while rows is null, so a later parameter set keeps the
            // current list, including one set by UpdateList.
            rows = rows ?? FullList();

        }
        protected async Task editRow(TItem item)
        {
            // Opens the modal editor on a context wrapping this row's item. The callback runs
            // Update only when its first argument b is true.
            await modalService.EditableAsync<TItem>("Edit ...", null, new EditableContext(item), async (b, i) =>
                {
                    if (b && Update != null)
                        Update(i, null); 
                    // The row shows the saved values.
                    if (b) await InvokeAsync(StateHasChanged);
                    return true;
                }
            );

        }

        /// <summary>
        /// Replaces the rows and redraws, and because rows is now non-null, later parameter sets no
        /// longer call FullList.
        /// </summary>
        public void UpdateList(IEnumerable<TItem> list)
        {
            rows = list;
            StateHasChanged();
        }
    }
}
