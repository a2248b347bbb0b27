/*
 * Renders one property of a target object as a Blazorise form field and writes the user's edits
 * back to that object. OnParametersSetAsync asks EditableService whether a Custom field should be
 * drawn entirely by the service. Otherwise RenderField builds the label, body, help text, buttons
 * and progress bar, and calls RenderEditor for the input control that matches Field.EditFieldType.
 * Every edit goes through setValueAsync: OnChange runs first and may cancel, then the value is set
 * on EditableContext.Target and AfterChange runs. Validation runs the field's validations from
 * Blazorise's synchronous validator callback, but only once the first render has finished.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Blazorise;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Services;
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;
using Elvavex.Web.Components;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Caching.Memory;

namespace Elvavex.BlazorAdmin.Components.Editable
{
    /// <summary>
    /// Base field component. Subclasses can change the wrapper by overriding RenderField, or change
    /// only the input control by overriding RenderEditor.
    /// </summary>
    public class EditableFieldBase : ComponentBase, IEditableFieldControl
    {
        /// <summary>
        /// When true, adds the editable-field-horizontal class and passes Horizontal to Blazorise
        /// Field, so the column sizes below lay out the label and the body side by side.
        /// </summary>
        [Parameter] public bool Horizontal { get; set; } = false;
        /// <summary>
        /// The label is shown only when this is true and Field.Title is not "-".
        /// </summary>
        [Parameter] public bool Showlabel { get; set; } = true;

        /// <summary>
        /// Must be set. OnParametersSetAsync and both render methods use it without a null check.
        /// </summary>
        [Parameter] public EditableFieldInfo Field { get; set; }

        [Parameter] public IEditable Editable { get; set; }
        /// <summary>
        /// Supplies the Target object that every read and write works on. When it is null,
        /// TargetObject is null too.
        /// </summary>
        [Parameter] public EditableContext EditableContext { get; set; }

        public object TargetObject => EditableContext?.Target;

        /// <summary>
        /// Raised before a new value is applied. A handler that sets Cancel on the args stops the
        /// write and AfterChange is not raised.
        /// </summary>
        [Parameter] public EventCallback<ValueChangeEventArgs<object>> OnChange { get; set; }


        /// <summary>
        /// Raised with this component as its argument, only after a value has actually been written
        /// to the target.
        /// </summary>
        [Parameter] public EventCallback AfterChange { get; set; }

        /// <summary>
        /// Column sizes passed on to Blazorise Field, FieldLabel and FieldBody in that order.
        /// </summary>
        [Parameter] public IFluentColumn FieldColumnSize { get; set; }
        [Parameter] public IFluentColumn LabelColumnSize { get; set; }
        [Parameter] public IFluentColumn EditColumnSize { get; set; }

        /// <summary>
        /// Checked for null when the render type is computed, but RenderCustomControl is called on
        /// it without a check.
        /// </summary>
        [Inject] private EditableService editableService { get; set; } = null;
        [Inject] private Elvavex.Web.IModalService modalService { get; set; }
        [Inject] private FileService fileService { get; set; }

        /// <summary>
        /// Recomputed on every parameter set. Any value other than None makes RenderField hand the
        /// whole field, label included, to EditableService.
        /// </summary>
        private EditableControlRenderType renderType;
        /// <summary>
        /// Set after the first render and never reset. validate ignores every call made before
        /// then.
        /// </summary>
        protected bool firstRendered = false;

        /// <summary>
        /// isProgress shows the upload progress bar. progress holds the percentage from 0 to 100
        /// that the bar displays.
        /// </summary>
        protected bool isProgress = false;
        protected int progress = 0;

        /// <inheritdoc />
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // Only Custom fields ask the service. For example, a Custom field for which the
            // service returns None, or a missing service, falls back to None and is drawn by
            // RenderEditor's Custom case inside the normal wrapper.
            renderType = Field.EditFieldType == EditFieldType.Custom ? editableService?.GetCustomControlRenderType(Editable, Field, EditableContext) ?? EditableControlRenderType.None : EditableControlRenderType.None;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            firstRendered = true;
        }

        protected T getValue<T>(EditableFieldInfo field)
        {
            // Reads the field's value from the current target through
            // EditableFieldInfo.GetValue<T>. Every editor in RenderEditor reads its value this
            // way.
            return field.GetValue<T>(TargetObject);
        }

        protected string getDisplayValue(EditableFieldInfo field)
        {
            // With a display template, the formatted text is built from the template instead of
            // the raw value. It returns null when there is no target.
            if (field.DisplayTemplate != null)
            {
                if (TargetObject == null) return null;
                var param = new object[] { TargetObject, field.DisplayTemplate };
                // FormatTemplate is generic over the target type, so it is called through
                // reflection with the runtime type of TargetObject. It receives the target and the
                // template, and the result is cast to string.
                return (string)ReflectionHelper.InvokeGeneric(typeof(EditableFieldInfo), field, new Type[] { TargetObject.GetType() }, nameof(EditableFieldInfo.FormatTemplate), ref param);
            }

            // Without a template, the raw value is read as a string.
            return getValue<string>(field);
        }

        protected async Task setValueAsync(EditableFieldInfo field, object value)
        {
            var args = new ValueChangeEventArgs<object>(value);
            // The new value is wrapped in args so that an OnChange handler can inspect it and set
            // Cancel before anything is written.
            await OnChange.InvokeAsync(args);
            if (!args.Cancel)
            {
                // The value is written only after OnChange has finished and did not cancel.
                // AfterChange therefore always sees the updated target.
                field.SetValue(TargetObject, value);
                await AfterChange.InvokeAsync(this);
            }
        }

        /// <summary>
        /// Validator events
        /// </summary>
        /// <param name="field"></param>
        /// <param name="e"></param>
        protected void validate(EditableFieldInfo field, ValidatorEventArgs e) 
        {
            // Before the first render the args are left untouched, so Blazorise keeps its default
            // status for the field.
            if (!firstRendered) return;
            try
            {
                // Blazorise's Validator parameter is a synchronous Action, so the asynchronous
                // validation is waited on here and its status is written into e.
                AsyncHelper.AsyncResult(validateAsync(Field, e)).ToString();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown wrapped, with the field name in the message and the
                // original exception kept as the inner exception.
                throw new Exception($"Chyba validace pole '{field.Name}': {ex.Message}", ex);
            }

        }

        private async Task<bool> validateAsync(EditableFieldInfo field, ValidatorEventArgs e) 
        {
            // One result per configured validation, each starting as Valid. A field without
            // validations therefore ends up as Success.
            var results = field.Validations.Select(it=>new ValidationResult(){Validation = it}).ToList();

            foreach (var v in results)
            {
                try
                {
                    // Validations run one after another. Each one gets the field, the candidate
                    // value e.Value (not yet written to the target) and the target object.
                    v.Valid = await v.Validation.Validate(field, e.Value, TargetObject);
                    v.Valid.ToString();
                }
                catch (Exception ex)
                {
                    // A validation that throws counts as failed. It is replaced by a
                    // ValidationBase whose message holds the field name and the exception text, so
                    // the error appears on the field instead of propagating.
                    v.Valid = false;
                    v.Validation = new ValidationBase((f,b,t)=>false, "ERROR in validating field "+field.Name+":"+ex.Message);
                }
            }

            var failed = results.Where(it => !it.Valid).Select(it=>it.Validation).ToList();
            if (failed.Count > 0)
            {
                // All failure messages are joined. For example, two failed validations with
                // messages "Required" and "Too long" give ErrorText "Required, Too long".
                e.ErrorText = failed.Select(it => it.ErrorMessage).Join(", ");
                e.Status = ValidationStatus.Error;
                return false;
            }

            // Reached only when no validation failed. The field is marked Success and any earlier
            // error status is replaced.
            e.Status = ValidationStatus.Success;
            return true;
        }

        protected void OnProgressed(FileProgressedEventArgs e) 
        {
            // e.Progress is treated as a fraction. For example, 0.42 becomes 42 and then
            // re-renders the progress bar.
            progress = (int)(100 * e.Progress);
            StateHasChanged();
        }

        protected async Task fileSave(FileChangedEventArgs e) 
        {
            try
            {
                // Only the first selected file is handled, which matches the editor being created
                // with Multiple set to false.
                var file = e.Files.FirstOrDefault();
                if (file != null)
                {
                    using MemoryStream stream = new MemoryStream();
                    // The flag is set and a render is requested before the copy starts, so the
                    // progress bar is visible while the file is read.
                    isProgress = true;
                    await InvokeAsync(StateHasChanged);
                    await file.WriteToStreamAsync(stream);
                    // The file service receives the whole copied stream, the file name and the
                    // target. The string it returns becomes the field's new value through
                    // setValueAsync, so OnChange can still cancel it.
                    var url = await fileService.SaveAsync(stream, file.Name, TargetObject);
                    await setValueAsync(Field, url);
                }
            }
            catch (Exception ex)
            {
                // Errors from reading, saving or the change callbacks are shown in a modal and not
                // rethrown.
                await modalService.ShowExceptionAsync(ex);
            }
            finally
            {
                // Runs on success and on failure, so the progress bar is always removed when the
                // upload ends.
                isProgress = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The component's whole output is RenderField wrapped around the default RenderEditor.
            __builder.AddContent(0, RenderField(RenderEditor));
        }

        /// <summary>
        /// Takes the editor factory as an argument, so a subclass can reuse this wrapper around a
        /// different input control.
        /// </summary>
        public virtual RenderFragment RenderField(Func<RenderFragment> renderEditor)=>
            __builder2 => 
            {
                // Hidden fields render nothing at all.
                if (Field.EditFieldType != EditFieldType.Hidden) 
                {
                    if (renderType != EditableControlRenderType.None) 
                    {
                        // The service-rendered control replaces the whole wrapper. Its changes
                        // still go through setValueAsync so OnChange and AfterChange run.
                        __builder2.AddContent(1, editableService.RenderCustomControl(Editable, Field, EditableContext, async e => await setValueAsync(Field, e.Value)));
                    }
                    else 
                    {
                        var showLabel = Showlabel && Field.Title!="-";
                        __builder2.OpenElement(2, "div");
                        // The classes combine editable-field, the optional horizontal and no-label
                        // markers, and class names derived from the field name (or "UnknownField"
                        // when it is null) and from the edit type.
                        __builder2.AddAttribute(3, "class", $"editable-field {(Horizontal ? "editable-field-horizontal" : "")} {(showLabel ? "" : "no-label")} editable-field-{StringHelper.FormatAsClassname(Field.Name ?? "UnknownField")} editable-field-type-{StringHelper.FormatAsClassname(Field.EditFieldType.ToString())}");

                        __builder2.OpenComponent<Blazorise.Field>(4);
                        __builder2.AddComponentParameter(5, "Horizontal", Horizontal);
                        __builder2.AddComponentParameter(6, "ColumnSize", FieldColumnSize);
                        __builder2.AddAttribute(7, "ChildContent", (RenderFragment)(__builder3 =>
                        {
                            if (showLabel)
                            {
                                __builder3.OpenComponent<FieldLabel>(8);
                                __builder3.AddComponentParameter(9, "ColumnSize", LabelColumnSize);
                                __builder3.AddAttribute(10, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(11, Field.Title)));
                                __builder3.CloseComponent();
                            }

                            __builder3.OpenComponent<FieldBody>(12);
                            __builder3.AddComponentParameter(13, "ColumnSize", EditColumnSize);
                            __builder3.AddAttribute(14, "ChildContent", (RenderFragment)(__builder4 =>
                            {
                                // The Blazorise Validation wrapper is added only when the field
                                // has validations. Its validator closure sends every check to
                                // validate.
                                if (Field.Validations?.Any() == true)
                                {
                                    __builder4.OpenComponent<Blazorise.Validation>(15);
                                    __builder4.AddComponentParameter(16, "Validator", (Action<ValidatorEventArgs>)(e => validate(Field, e)));
                                    __builder4.AddAttribute(17, "ChildContent", (RenderFragment)(__builder5 => __builder5.AddContent(18, renderEditor())));
                                    __builder4.CloseComponent();
                                }
                                else
                                {
                                    __builder4.AddContent(19, renderEditor());
                                }

                                // A non-empty Description is shown as help text under the editor.
                                if (!string.IsNullOrEmpty(Field.Description))
                                {
                                    __builder4.OpenComponent<FieldHelp>(20);
                                    __builder4.AddAttribute(21, "ChildContent", (RenderFragment)(__builder5 => __builder5.AddContent(22, Field.Description)));
                                    __builder4.CloseComponent();
                                }

                                if (Field.Buttons?.Any() == true)
                                {
                                    __builder4.OpenElement(23, "div");
                                    __builder4.AddAttribute(24, "class", "field-buttons");
                                    // Each button's key is its caption. Its value is an async
                                    // callback that receives the field and the current target when
                                    // clicked.
                                    foreach (var b in Field.Buttons)
                                    {
                                        __builder4.OpenElement(25, "button");
                                        __builder4.AddAttribute(26, "class", "btn btn-field");
                                        __builder4.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await b.Value(Field, TargetObject)));
                                        __builder4.AddContent(28, b.Key);
                                        __builder4.CloseElement();
                                    }
                                    __builder4.CloseElement();
                                }

                                // Shown only while fileSave is running. Its value comes from
                                // progress, which OnProgressed updates.
                                if (isProgress)
                                {
                                    __builder4.OpenComponent<Progress>(29);
                                    __builder4.AddAttribute(30, "ChildContent", (RenderFragment)(__builder5 =>
                                    {
                                        __builder5.OpenComponent<ProgressBar>(31);
                                        __builder5.AddComponentParameter(32, "Max", 100);
                                        // Cast to int? because that is the type the ProgressBar
                                        // Value parameter takes.
                                        __builder5.AddComponentParameter(33, "Value", (int?)progress);
                                        __builder5.CloseComponent();
                                    }));
                                    __builder4.CloseComponent();
                                }
                            }));
                            __builder3.CloseComponent();
                        }));
                        __builder2.CloseComponent();

                        __builder2.CloseElement();
                    }
                }
            };

        /// <summary>
        /// Chooses the input control from Field.EditFieldType. Every editable control reads through
        /// getValue and writes back through setValueAsync.
        /// </summary>
        public virtual RenderFragment RenderEditor() => __builder2 => {
                switch (Field.EditFieldType) {
                    case EditFieldType.File:
                        __builder2.OpenComponent<FileEdit>(34);
                        __builder2.AddComponentParameter(35, "Multiple", false);
                        // Upload events are bound to fileSave and OnProgressed. The current stored
                        // value, such as a saved URL, is shown as the editor's content.
                        __builder2.AddComponentParameter(36, "Changed", EventCallback.Factory.Create<FileChangedEventArgs>(this, fileSave));
                        __builder2.AddComponentParameter(37, "Progressed", EventCallback.Factory.Create<FileProgressedEventArgs>(this, OnProgressed));
                        __builder2.AddAttribute(38, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(39, getValue<string>(Field))));
                        __builder2.CloseComponent();
                        break;
                    // None shows the display value, with the template applied if there is one, in
                    // a read-only text box.
                    case EditFieldType.None:
                        __builder2.OpenComponent<TextEdit>(40);
                        __builder2.AddComponentParameter(41, "Text", getDisplayValue(Field));
                        __builder2.AddComponentParameter(42, "ReadOnly", true);
                        __builder2.CloseComponent();
                        break;
                    // TextArea shows the raw string in a read-only memo box and never writes back.
                    case EditFieldType.TextArea:
                        __builder2.OpenComponent<MemoEdit>(43);
                        __builder2.AddComponentParameter(44, "Text", getValue<string>(Field));
                        __builder2.AddComponentParameter(45, "ReadOnly", true);
                        __builder2.CloseComponent();
                        break;
                    case EditFieldType.HtmlText:
                        __builder2.OpenElement(46, "div");
                        __builder2.AddAttribute(47, "class", "html-value");
                        // The display value is inserted as markup, not as encoded text.
                        __builder2.AddContent(48, (MarkupString)getDisplayValue(Field));
                        __builder2.CloseElement();
                        break;
                    case EditFieldType.YesNo:
                        // Three-state checkbox bound to a nullable bool, with the field title as
                        // its caption.
                        __builder2.OpenComponent<Check<bool?>>(49);
                        __builder2.AddComponentParameter(50, "Inline", true);
                        __builder2.AddComponentParameter(51, "Checked", getValue<bool?>(Field));
                        __builder2.AddComponentParameter(52, "CheckedChanged", EventCallback.Factory.Create<bool?>(this, async v => await setValueAsync(Field, v)));
                        __builder2.AddAttribute(53, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(54, Field.Title)));
                        __builder2.CloseComponent();
                        break;
                    // The four string types share one TextEdit. getTextRole sets the input role,
                    // and the Feedback slot shows the message from the surrounding Validation.
                    case EditFieldType.String:
                    case EditFieldType.Password:
                    case EditFieldType.Email:
                    case EditFieldType.URL:
                        __builder2.OpenComponent<TextEdit>(55);
                        __builder2.AddComponentParameter(56, "Text", getValue<string>(Field));
                        __builder2.AddComponentParameter(57, "TextChanged", EventCallback.Factory.Create<string>(this, async v => await setValueAsync(Field, v)));
                        __builder2.AddComponentParameter(58, "Role", getTextRole(Field));
                        __builder2.AddAttribute(59, "Feedback", (RenderFragment)(__builder3 =>
                        {
                            __builder3.OpenComponent<ValidationError>(60);
                            __builder3.CloseComponent();
                        }));
                        __builder2.CloseComponent();
                        break;
                    case EditFieldType.Memo:
                        __builder2.OpenComponent<MemoEdit>(61);
                        // Editable multi-line text box, five rows high.
                        __builder2.AddComponentParameter(62, "Rows", (int?)5);
                        __builder2.AddComponentParameter(63, "Text", getValue<string>(Field));
                        __builder2.AddComponentParameter(64, "TextChanged", EventCallback.Factory.Create<string>(this, async v => await setValueAsync(Field, v)));
                        __builder2.CloseComponent();
                        break;

                    case EditFieldType.Float:
                        // Number formatting comes from CustomEditParam when it holds
                        // FloatEditOptions, and from default options otherwise.
                        var floatEdit = (Field.CustomEditParam as FloatEditOptions ?? new());
                        // AllowNull picks the generic type. decimal? lets the box be cleared,
                        // while decimal always holds a number. Values are read and written as
                        // decimal in both cases.
                        if (Field.AllowNull) 
                        {
                            __builder2.OpenComponent<NumericEdit<decimal?>>(65);
                            __builder2.AddComponentParameter(66, "Value", getValue<decimal?>(Field));
                            __builder2.AddComponentParameter(67, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, async v => await setValueAsync(Field, v)));
                            __builder2.AddComponentParameter(68, "Culture", floatEdit.Culture);
                            __builder2.AddComponentParameter(69, "DecimalsSeparator", floatEdit.DecimalsSeparator);
                            __builder2.AddComponentParameter(70, "Decimals", floatEdit.Decimals);
                            __builder2.CloseComponent();
                        }
                        else 
                        {
                            __builder2.OpenComponent<NumericEdit<decimal>>(71);
                            __builder2.AddComponentParameter(72, "Value", getValue<decimal>(Field));
                            __builder2.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<decimal>(this, async v => await setValueAsync(Field, v)));
                            __builder2.AddComponentParameter(74, "Culture", floatEdit.Culture);
                            __builder2.AddComponentParameter(75, "DecimalsSeparator", floatEdit.DecimalsSeparator);
                            __builder2.AddComponentParameter(76, "Decimals", floatEdit.Decimals);
                            __builder2.CloseComponent();
                        }
                        break;
                    case EditFieldType.Int:
                        // Same choice as Float, but with int or int? and no culture or decimals
                        // settings.
                        if (Field.AllowNull) 
                        {
                            __builder2.OpenComponent<NumericEdit<int?>>(77);
                            __builder2.AddComponentParameter(78, "Value", getValue<int?>(Field));
                            __builder2.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<int?>(this, async v => await setValueAsync(Field, v)));
                            __builder2.CloseComponent();
                        }
                        else 
                        {
                            __builder2.OpenComponent<NumericEdit<int>>(80);
                            __builder2.AddComponentParameter(81, "Value", getValue<int>(Field));
                            __builder2.AddComponentParameter(82, "ValueChanged", EventCallback.Factory.Create<int>(this, async v => await setValueAsync(Field, v)));
                            __builder2.CloseComponent();
                        }
                        break;
                    // Date1 edits a date only. Date2 also switches the input to date-and-time
                    // mode. Both use the dd.MM.yyyy pattern and bind to DateTime?.
                    case EditFieldType.Date1:
                        __builder2.OpenComponent<DateEdit<DateTime?>>(83);
                        __builder2.AddComponentParameter(84, "Date", getValue<DateTime?>(Field));
                        __builder2.AddComponentParameter(85, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, async v => await setValueAsync(Field, v)));
                        __builder2.AddComponentParameter(86, "Pattern", "dd.MM.yyyy");
                        __builder2.CloseComponent();
                        break;
                    case EditFieldType.Date2:
                        __builder2.OpenComponent<DateEdit<DateTime?>>(87);
                        __builder2.AddComponentParameter(88, "InputMode", DateInputMode.DateTime);
                        __builder2.AddComponentParameter(89, "Date", getValue<DateTime?>(Field));
                        __builder2.AddComponentParameter(90, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, async v => await setValueAsync(Field, v)));
                        __builder2.AddComponentParameter(91, "Pattern", "dd.MM.yyyy");
                        __builder2.CloseComponent();
                        break;
                    case EditFieldType.Html:
                        // Rich HTML editor of the ClassicRTE type, bound to the string value.
                        __builder2.OpenComponent<DevHtmlEditor>(92);
                        __builder2.AddComponentParameter(93, "Value", getValue<string>(Field));
                        __builder2.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<string>(this, async v => await setValueAsync(Field, v)));
                        __builder2.AddComponentParameter(95, "EditorType", Elvavex.Web.Config.HtmlEditorType.ClassicRTE);
                        __builder2.CloseComponent();
                        break;
                    case EditFieldType.FixedList:
                        // The choices come from the field itself, for the current target, with
                        // null as the third argument.
                        var selectValues = Field.GetSelectItems(TargetObject, Field, null);

                        var selectedValue = getValue<object>(Field);
                        // A required list with no value takes the value of the first item marked
                        // Selected, or else the first item's value. It is written back without
                        // waiting for the write to finish, and is shown immediately.
                        if (!Field.AllowNull && selectedValue == null) {
                            selectedValue = (selectValues.Where(it=>it.Selected).Select(it=>it.Value).FirstOrDefault() ?? selectValues.Select(it=>it.Value).FirstOrDefault());
                            _ = setValueAsync(Field, selectedValue);
                        }

                        __builder2.OpenComponent<Select<object>>(96);
                        __builder2.AddComponentParameter(97, "SelectedValue", selectedValue);
                        __builder2.AddComponentParameter(98, "SelectedValueChanged", EventCallback.Factory.Create<object>(this, async v => await setValueAsync(Field, v)));
                        __builder2.AddAttribute(99, "ChildContent", (RenderFragment)(__builder3 =>
                        {
                            // A nullable list gets an empty first item with no value, which lets
                            // the user clear the selection.
                            if (Field.AllowNull) {
                                __builder3.OpenComponent<SelectItem<object>>(100);
                                __builder3.CloseComponent();
                            }
                            // Each item's Value is bound and its Title is shown as the option
                            // text.
                            foreach (var item in selectValues) {
                                __builder3.OpenComponent<SelectItem<object>>(102);
                                __builder3.AddComponentParameter(103, "Value", item.Value);
                                __builder3.AddAttribute(104, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(105, item.Title)));
                                __builder3.CloseComponent();
                            }
                        }));
                        __builder2.CloseComponent();
                        break;
                    case EditFieldType.Custom:
                        // Reached when the service reported no special render type. The custom
                        // control is then drawn inside the normal label and body wrapper.
                        __builder2.AddContent(106, editableService.RenderCustomControl(Editable, Field, EditableContext, async e => await setValueAsync(Field, e.Value)));
                        break;
                    default:
                        // Types with no case above show a red alert naming the missing editor type
                        // instead of a control.
                        __builder2.OpenComponent<Alert>(107);
                        __builder2.AddComponentParameter(108, "Color", Color.Danger);
                        __builder2.AddComponentParameter(109, "IsShow", true);
                        __builder2.AddAttribute(110, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(111, $"Editor {Field.EditFieldType} is not implemented")));
                        __builder2.CloseComponent();
                        break;
                }
            };    

        /// <summary>
        /// Maps the string-like edit types to a TextEdit role. Every other type gets the plain Text
        /// role.
        /// </summary>
        protected TextRole getTextRole(EditableFieldInfo field) {
            switch (field.EditFieldType) {
                case EditFieldType.Password:
                    return TextRole.Password;
                case EditFieldType.Email:
                    return TextRole.Email;
                case EditFieldType.URL:
                    return TextRole.Url;
                default:
                    return TextRole.Text;
            }
        }

        /// <summary>
        /// Pairs one configured validation with its outcome. On an exception, Validation is
        /// replaced by a substitute that carries the error message.
        /// </summary>
        private class ValidationResult {
            public Elvavex.Web.Models.IValidation Validation { get; set; }
            public Task Task { get; set; }
            public bool Valid { get; set; } = true;
        }
    }

}
