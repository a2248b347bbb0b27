/*
 * Renders an edit form for one TItem target, puts its non-readonly fields into tabs by group, and
 * writes each edited value straight back to the target. Fields with no group go into a first tab
 * named general, and each named group gets its own tab and panel. On each parameter set, the form
 * puts its own Blazorise validation in front of any OnValidate handler that the EditableContext
 * already has. Edits arrive through valueChanged, which sets the field. When AutoSave is on, it
 * also saves persistable targets one at a time and reports the result through OnMessage.
 */
using Blazorise;
using Blazorise.Components;
using Blazorise.TreeView;
using Elvavex.BlazorAdmin.Models;
using Elvavex.BlazorAdmin.Services;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Elvavex.BlazorAdmin.Components {
    /// <summary>
    /// Fields come from the injected IEditable for the given EditableContext, and every edit is
    /// applied to EditableContext.Target.
    /// </summary>
    public class DevEditableForm<TItem> : DevEditableFormBase<TItem> {

        [Inject]
        protected IEditable<TItem> Editable { get; set; }

        [Inject]
        protected Elvavex.Web.IModalService modalService { get; set; }

        [Parameter]
        public EventCallback<ModalMessageEventArgs> OnMessage { get; set; }

        [Parameter]
        public EditableContext EditableContext { get; set; }

        [Parameter]
        public bool IsCreate { get; set; } = false;

        /// <summary>
        /// When true, each accepted value change in valueChanged is followed by Validate and a save
        /// attempt.
        /// </summary>
        [Parameter]
        public bool AutoSave { get; set; } = true;

        /// <summary>
        /// Passed to every field editor, and when it is set with no label or edit column size
        /// given, OnParametersSetAsync fills in the defaults.
        /// </summary>
        [Parameter]
        public bool Horizontal { get; set; } = false;

        /// <summary>
        /// Passed unchanged to each field editor together with the other layout values in
        /// RenderFields.
        /// </summary>
        [Parameter]
        public IFluentColumn FieldColumnSize { get; set; }

        [Parameter]
        public IFluentColumn LabelColumnSize { get; set; }

        [Parameter]
        public IFluentColumn EditColumnSize { get; set; }

        [Parameter]
        public bool Showlabel { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // The class suffix is the lowercased type name, so a TItem named Article gives
            // "editable-form editable-form-article".
            __builder.AddAttribute(1, "class", "editable-form editable-form-" + typeof(TItem).Name.ToLower());
            // GroupBy is deferred, so the query is evaluated again each time groups is enumerated
            // below (FirstOrDefault, Count and both Where loops).
            var groups = Editable.GetFields(EditableContext).Where(it => !it.Readonly).GroupBy(it => it.Group);
            // Holds the group of ungrouped fields, or null when every editable field has a group.
            var fields = groups.FirstOrDefault(it => string.IsNullOrEmpty(it.Key));
            __builder.AddContent(2, renderDebugInfo());
            __builder.AddMarkupContent(3, "\r\n\r\n    ");
            __builder.OpenComponent<Blazorise.Validations>(4);
            __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                // Any editable field produces at least one group, so tabs render whenever the form
                // has something to edit.
                if (groups.Count() > 0)
                {
                    __builder2.OpenComponent<Blazorise.Tabs>(6);
                    // The selected tab is bound to selectedTab, and changes go through selectTab,
                    // which also stores them in modal state.
                    __builder2.AddComponentParameter(7, "SelectedTab", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(selectedTab));
                    __builder2.AddComponentParameter(8, "SelectedTabChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, selectTab)));
                    __builder2.AddAttribute(9, "Items", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        if (fields != null)
                        {
                            __builder3.OpenComponent<Blazorise.Tab>(10);
                            // This name must match the panel name "general" below and the default
                            // in OnParametersSetAsync, or the tab would select no panel.
                            __builder3.AddComponentParameter(11, "Name", "general");
                            __builder3.AddComponentParameter(12, "Class", "fields-tab fields-tab-general");
                            __builder3.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.AddMarkupContent(14, "Obecné");
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                        foreach (var g in groups.Where(it => !string.IsNullOrEmpty(it.Key)))
                        {
                            __builder3.OpenComponent<Blazorise.Tab>(15);
                            // The tab name and panel name are both built with FormatAsClassname
                            // from the same key, which is how a tab finds its panel, while the
                            // caption shows the raw key.
                            __builder3.AddComponentParameter(16, "Name", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Elvavex.Helpers.StringHelper.FormatAsClassname(g.Key)));
                            __builder3.AddComponentParameter(17, "Class", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("fields-tab fields-tab-" + Elvavex.Helpers.StringHelper.FormatAsClassname(g.Key)));
                            __builder3.AddAttribute(18, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.AddContent(19, g.Key);
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                    }
                    ));
                    __builder2.AddAttribute(20, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        if (fields != null)
                        {
                            __builder3.OpenComponent<Blazorise.TabPanel>(21);
                            __builder3.AddComponentParameter(22, "Name", "general");
                            __builder3.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.OpenElement(24, "div");
                                __builder4.AddAttribute(25, "class", "fields-group fields-group-general");
                                __builder4.AddContent(26, RenderFields(fields));
                                __builder4.CloseElement();
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                        foreach (var g in groups.Where(it => !string.IsNullOrEmpty(it.Key)))
                        {
                            __builder3.OpenComponent<Blazorise.TabPanel>(27);
                            __builder3.AddComponentParameter(28, "Name", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Elvavex.Helpers.StringHelper.FormatAsClassname(g.Key)));
                            __builder3.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.OpenElement(30, "div");
                                __builder4.AddAttribute(31, "class", "fields-group fields-group-" + Elvavex.Helpers.StringHelper.FormatAsClassname(g.Key));
                                __builder4.AddContent(32, RenderFields(g));
                                __builder4.CloseElement();
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                    }
                    ));
                    __builder2.CloseComponent();
                }
                else
                {
                    // groups is empty only when there are no editable fields, so fields is null
                    // here and nothing renders.
                    if (fields != null)
                    {
                        __builder2.AddContent(33, RenderFields(fields));
                    }
                }
            }
            ));
            // The captured Validations instance is what the OnValidate handler calls, so that
            // handler can only run after the form has rendered once.
            __builder.AddComponentReferenceCapture(34, (__value) => {
                validations = (Blazorise.Validations)__value;
            }
            );
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        Validations validations;
        /// <summary>
        /// Holds the handler this form installed, so a later parameter set can tell whether the
        /// context still carries it.
        /// </summary>
        Func<Task<bool>> validateAll;
        private string selectedTab;
        protected override async Task OnParametersSetAsync()
        {
            // The defaults split the row 3 and 9 of Blazorise's 12 grid columns, but only when
            // neither size was supplied.
            if (Horizontal && LabelColumnSize == null && EditColumnSize == null)
            {
                LabelColumnSize = ColumnSize.Is3;
                EditColumnSize = ColumnSize.Is9;
            }

            base.OnParametersSet();
            // The selected tab is restored from modal state only once per component, and falls
            // back to "general" when nothing was stored.
            if (string.IsNullOrEmpty(selectedTab))
            {
                selectedTab = await modalService.GetModalStateValueAsync<string>("selectedTab", "general");
            }
            // The previous handler is captured before the replacement so it can be chained instead
            // of overwritten. Field validation runs first, and the custom handler runs only if
            // that passes. A context that already has this form's handler is not wrapped again.
            if (validateAll != null && EditableContext.OnValidate == validateAll) return;
            var customValidation = EditableContext.OnValidate;
            EditableContext.OnValidate = validateAll = async () => {
                var result = validations.ValidateAll();
                if (result)
                {
                    // A missing custom handler counts as passing, and an existing one is awaited
                    // only after field validation has succeeded.
                    result = customValidation == null || await customValidation();
                }
                return result;
            };
        }
        /// <summary>
        /// The tab is kept both locally for rendering and in modal state, so OnParametersSetAsync
        /// can restore it the next time the form is built.
        /// </summary>
        protected async Task selectTab(string tab)
        {
            selectedTab = tab;
            await modalService.SetModalStateValueAsync("selectedTab", tab);
        }
        protected async Task valueChanged(ValueChangeEventArgs<object> e, EditableFieldInfo f)
        {
            // Compares the stored value with the new one to skip edits that change nothing. For
            // example, 5 to 5 or null to null returns early, while null to "" goes on.
            var oldValue = f.GetValue(EditableContext.Target);
            if (!(((oldValue != null || e.Value != null) && (oldValue == null || !oldValue.Equals(e.Value)))) || Object.Equals(oldValue, e.Value))
                return;

            // The target is changed before any validation or save, so a failed or skipped save
            // still leaves the new value on the object.
            f.SetValue(EditableContext.Target, e.Value);

            // Validate in this class returns true, so with AutoSave every real change goes on to a
            // save attempt.
            if (AutoSave && await Validate())
            {
                try
                {
                    // The semaphore has a count of 1, so saves from quick successive edits run one
                    // after another instead of overlapping.
                    await semaphore.WaitAsync();

                    // Targets that are not IPersistable are only changed in memory: nothing is
                    // saved and no message is sent.
                    if (EditableContext.Target is IPersistable)
                    {
                        try
                        {
                            // The SAVE event result decides whether to save. When it is false, the
                            // save and both the message and the SAVED event are skipped without
                            // any notice.
                            if (await EditableHelper.CallEvent(Editable, EditableEventType.SAVE, EditableContext))
                            {
                                PersistableHelper.Save(EditableContext.Target as IPersistable);
                                await OnMessage.InvokeAsync(new ModalMessageEventArgs("Uloženo v pořádku.", LogLevel.Information));
                                await EditableHelper.CallEvent(Editable, EditableEventType.SAVED, EditableContext);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            LogHelper.LogException<DevEditableForm<TItem>>(ex);
                            // Errors are logged and then shown through OnMessage when a handler is
                            // bound, and rethrown otherwise. In both cases the finally block
                            // releases the semaphore.
                            if (OnMessage.HasDelegate)
                                await OnMessage.InvokeAsync(new ModalMessageEventArgs(ex.Message, LogLevel.Error));
                            else
                                throw ex;
                        }
                    }
                }
                finally
                {
                    semaphore.Release();
                }
            }
        }

        public override Task<bool> Validate()
        {
            return Task.FromResult(true);

        }
        private SemaphoreSlim semaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Each field editor comes from editableService with valueChanged as its change callback.
        /// The layout parameters are passed as one anonymous object, so every editor gets the same
        /// sizes.
        /// </summary>
        public RenderFragment RenderFields(IEnumerable<EditableFieldInfo> fields)
        {
            return (__builder2) =>
            {
                foreach (var f in fields)
                {
                    __builder2.AddContent(35, editableService.RenderFieldEditor(f, Editable, EditableContext, valueChanged, null, new { Horizontal = Horizontal, LabelColumnSize = LabelColumnSize, EditColumnSize = EditColumnSize, FieldColumnSize = FieldColumnSize }));
                }
            }
            ;
        }
        protected RenderFragment renderDebugInfo()
        {
            // Schema name and UUID are written only for ContentBase targets, and any other target
            // yields an empty hidden div.
            var content = EditableContext.Target as ContentBase;
            return (__builder2) => {
                __builder2.OpenElement(36, "div");
                __builder2.AddAttribute(37, "style", "display: none");
                if (content != null)
                {
                    __builder2.AddContent(38, "Content: ");
                    __builder2.AddContent(39, content.SchemaName);
                    __builder2.AddContent(40, " UUID: ");
                    __builder2.AddContent(41, content.UUID);
                }
                __builder2.CloseElement();
            }
            ;
        }
    }
}
