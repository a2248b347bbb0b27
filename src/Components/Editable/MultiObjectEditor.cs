/*
 * A generic editor for a collection property of the edited object, shown as a grid with one column
 * per field of TItem. OnParametersSetAsync works out the columns and the create options from the
 * injected IEditable<TItem>, using a child editable context. Control parameters of type
 * MultiObjectEditorOptions can override the fields, the data source and the initial state of a new
 * item. The grid loads rows through getItems. Row actions and popup creates both end by refreshing
 * the parent's edit target, so it sees the changed collection.
 */
using Blazorise;
using Elvavex.BlazorAdmin.Services;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components.Editable
{
    public class MultiObjectEditor<TItem> : EditableContentComponentBase
    {
        [Inject] MultiObjectEditableService multiObjectService { get; set; } = null;
        /// <summary>
        /// Describes TItem, giving the grid columns, the create options and the create/save calls
        /// used by onNewItem.
        /// </summary>
        [Inject] IEditable<TItem> itemEditable { get; set; } = null;

        protected MultiObjectEditorOptions<TItem> options;
        protected IEnumerable<EditableFieldInfo> itemFields;
        /// <summary>
        /// Options computed with ForCreate set; AllowPopupCreate decides whether the create action
        /// appears and CreateTitle labels it.
        /// </summary>
        protected EditableOptions itemCreateEditableOptions;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            #pragma warning disable 1998
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "custom-edit-multiobject");
            __builder.OpenComponent<global::Elvavex.Web.Components.DevGrid<TItem>>(2);
            __builder.AddComponentParameter(3, "OnGetDataAsync", (System.Func<global::Elvavex.Web.Services.GetDataContext<TItem>, System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<TItem>>>)(getItems));
            __builder.AddAttribute(4, "Columns", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // One sort-enabled or plain column per field. Filtering is off for every column.
                foreach (var itemField in itemFields
                )
                {
                    __builder2.OpenComponent<global::Elvavex.Web.Components.DevGridFieldColumn<TItem>>(5);
                    __builder2.AddComponentParameter(6, "Field", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Elvavex.Web.Models.EditableFieldInfo>(itemField));
                    // The cast turns the field's property accessor into the expression type the
                    // column expects for TItem.
                    __builder2.AddComponentParameter(7, "Property", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<TItem, System.Object>>>((System.Linq.Expressions.Expression<System.Func<TItem, System.Object>>)itemField.GetProperty<TItem>()));
                    __builder2.AddComponentParameter(8, "AllowFilter", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                    __builder2.AddComponentParameter(9, "Sortable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(itemField.AllowSort));
                    __builder2.AddComponentParameter(10, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(itemField.Title));
                    __builder2.CloseComponent();
                }
                __builder2.OpenComponent<global::Elvavex.Web.Components.DevGridActionColumn<TItem>>(11);
                // After any row action, refreshGrid refreshes the parent's target and returns
                // true.
                __builder2.AddComponentParameter(12, "AfterAction", (System.Func<global::Elvavex.Web.Components.ColumnTemplateModel<TItem>, global::Elvavex.Web.Components.ColumnActionType, System.Threading.Tasks.Task<bool>>)(refreshGrid));
                __builder2.AddComponentParameter(13, "AllowFilter", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                __builder2.AddComponentParameter(14, "Sortable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                __builder2.CloseComponent();
            }
            ));
            __builder.AddAttribute(15, "Actions", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // Null options, before OnParametersSetAsync has run, count as not allowed.
                if (itemCreateEditableOptions?.AllowPopupCreate ?? false)
                {
                    __builder2.OpenComponent<global::Elvavex.Web.Components.DevGridAction<TItem>>(16);
                    __builder2.AddComponentParameter(17, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(itemCreateEditableOptions.CreateTitle));
                    __builder2.AddComponentParameter(18, "OnAction", (System.Func<global::Elvavex.Web.Components.DevGrid<TItem>, System.Threading.Tasks.Task>)(onNewItem));
                    __builder2.CloseComponent();
                }
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            #pragma warning restore 1998
        }
        /// <summary>
        /// The base call comes last, after options, itemFields and itemCreateEditableOptions are
        /// set.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // A child context linked to the current one and sharing its module key; it is reused
            // below with ForCreate changed.
            var itemsEditableContext = new EditableContext()
            {
                ParentContext = EditableContext,
                ModuleKey = EditableContext.ModuleKey,
                ForCreate = false,
            };

            // The control parameter must be present: options is read right away without a null
            // check.
            options = GetControlParam<MultiObjectEditorOptions<TItem>>();
            // A custom OnGetFields replaces the default field list and is given the item editable
            // to build from.
            itemFields = options.OnGetFields == null
                    ? itemEditable.GetFields(itemsEditableContext) : options.OnGetFields(itemEditable);

            // Flipped after the fields are read, so the columns come from the edit view and the
            // create options from the create view of the same context.
            itemsEditableContext.ForCreate = true;
            itemCreateEditableOptions = itemEditable.GetOptions(itemsEditableContext);

            await base.OnParametersSetAsync();
        }
        /// <summary>
        /// Builds a fresh TItem, lets the options adjust it, then opens the create dialog and saves
        /// the result if confirmed.
        /// </summary>
        async private Task onNewItem(DevGrid<TItem> grid)
        {
            object item = null;
            // Content types are built through ContentBase.Create. Any other type, or a null from
            // that call, falls back to Activator, which needs a public parameterless constructor.
            if (typeof(TItem).IsAssignableTo(typeof(ContentBase)))
                item = ContentBase.Create<TItem>();

            if (item == null)
                item = Activator.CreateInstance<TItem>();

            // The hook may return a different instance, which replaces the one built above.
            if (options.OnNewItem != null)
                item = options.OnNewItem(itemEditable, (TItem)item);

            // A creation context (ForCreate true) for the new item, sharing the parent's module
            // key and admin context accessor.
            var context = new EditableContext(item, EditableContext.ModuleKey, true, EditableContext.GetAdminContext);
            // The callback gets the edited item and a flag. Only when the flag is true is the item
            // saved. Refresh happens in both cases.
            await editableService.CreateAsync(itemEditable, context, modalService, async (t, b) => {
                if(b)
                {
                    // The dialog may hand back a different instance; storing it keeps the save
                    // working on the edited object.
                    if(context.Target != (object)t)
                        context.Target = t;

                    await editableService.SaveAsync(itemEditable, context);
                }
                // Refreshes the parent's target and then reloads the grid, so new rows appear.
                Editable.RefreshTarget(EditableContext);
                await grid.RefreshAsync();
            });
        }
        /// <summary>
        /// Starts from the bound property's value. A non-null result from OnGetData replaces it,
        /// and a null overall gives an empty list, so the grid never gets null.
        /// </summary>
        async protected virtual Task<IEnumerable<TItem>> getItems(GetDataContext<TItem> dataCtx)
        {
            var items = getValue<IEnumerable<TItem>>();
            if(options.OnGetData != null)
            {
                var result = await options.OnGetData(dataCtx);
                if (result != null)
                    items = result;
            }
            return items ?? new List<TItem>();
        }
        /// <summary>
        /// Refreshes the parent's edit target after a row action, then returns true.
        /// </summary>
        protected virtual Task<bool> refreshGrid(ColumnTemplateModel<TItem> model, ColumnActionType action)
        {
            Editable.RefreshTarget(EditableContext);
            return Task.FromResult(true);
        }
    }
}
