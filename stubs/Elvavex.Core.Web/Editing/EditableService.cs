// Stand-in for the framework: the editable service (editables by target type, edit and create dialogs, saving, custom field controls).
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Elvavex.Common;
using Elvavex.Persistency;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Editable;

namespace Elvavex.Web.Services.Editable
{
    /// <summary>How a custom control is placed: None inside the field's label and help, the others instead of the whole field.</summary>
    public enum EditableControlRenderType
    {
        None,
        FormControl,
        Modal,
    }

    /// <summary>A service rendering the editor of Custom fields of one control type (its key, see IKeyService).</summary>
    public interface ICustomEditableControl
    {
        RenderFragment Render(IEditable editable, EditableFieldInfo field, EditableContext editableContext, Func<ValueChangeEventArgs<object>, Task> onChange);
        EditableControlRenderType GetRenderType(IEditable editable, EditableFieldInfo field, object target);
    }
}

namespace Elvavex.Web.Components
{
    /// <summary>A value about to be set; a listener may cancel it.</summary>
    public class ValueChangeEventArgs<T> : EventArgs
    {
        public ValueChangeEventArgs() { }

        public ValueChangeEventArgs(T value)
        {
            Value = value;
        }

        /// <summary>The editor the change comes from.</summary>
        public object Sender { get; set; }
        public T Value { get; set; }
        public bool Cancel { get; set; }
    }

    /// <summary>A validation in progress: the value and its outcome (null when not decided).</summary>
    public interface IValidatorEventArgs
    {
        object Value { get; }
        bool? Valid { get; set; }
        string ErrorText { get; set; }
        IEnumerable<string> MemberNames { get; set; }
    }

    /// <summary>A component editing one field of an editable target.</summary>
    public interface IEditableFieldControl
    {
        EditableFieldInfo Field { get; }
        IEditable Editable { get; }
        EditableContext EditableContext { get; }
    }
}

namespace Elvavex.Web.Services
{
    /// <summary>Marks a component as the editor of Custom fields of a control type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class EditableControlAttribute : Attribute
    {
        public string ControlType { get; set; }
        /// <summary>Of several components for one control type, the one with the highest Order is used.</summary>
        public int Order { get; set; }
        public EditableControlRenderType ControlRender { get; set; } = EditableControlRenderType.None;
    }

    public class EditableServiceOptions
    {
        /// <summary>Forms save each change at once (for editables that allow it).</summary>
        public bool AutoSave { get; set; } = false;
    }

    /// <summary>A form of editable fields.</summary>
    public interface IDevEditableForm
    {
        Task<bool> Validate();
    }

    /// <summary>Finds editables for targets, runs the edit and create dialogs, saves, renders field editors and custom controls.</summary>
    public class EditableService
    {
        protected readonly IServiceProvider serviceProvider;
        protected readonly KeyDependencyFactory<ICustomEditableControl, string> registeredControls;

        public EditableServiceOptions Options { get; }

        public EditableService(IServiceProvider serviceProvider, KeyDependencyFactory<ICustomEditableControl, string> registeredControls, EditableServiceOptions options)
        {
            this.serviceProvider = serviceProvider;
            this.registeredControls = registeredControls;
            Options = options ?? new EditableServiceOptions();
        }

        /// <summary>The registered IEditable of the target's type (or of its nearest base type); null when there is none.</summary>
        public IEditable GetEditable(object target)
        {
            for (var t = target?.GetType(); t != null; t = t.BaseType)
                if (serviceProvider.GetService(typeof(IEditable<>).MakeGenericType(t)) is IEditable e)
                    return e;
            return null;
        }

        public IEditable<T> GetEditable<T>() => serviceProvider.GetService<IEditable<T>>();

        /// <summary>Edits the item in a dialog; on write the SAVE event may veto, then save runs and SAVED is raised.</summary>
        public virtual async Task EditAsync<T>(IEditable editable, EditableContext context, IModalService modalService, Func<T, Task> save)
        {
            var opts = editable.GetOptions(context);
            await modalService.EditableAsync<T>(opts.EditTitle, opts.EditDescription, context, async (write, item) =>
            {
                if (!write) return true;
                if (!await EditableHelper.CallEvent(editable, EditableEventType.SAVE, context)) return false;
                if (save != null) await save(item);
                await EditableHelper.CallEvent(editable, EditableEventType.SAVED, context);
                return true;
            });
        }

        /// <summary>Edits a new item in a dialog; result gets the item and whether it is to be written.</summary>
        public virtual async Task CreateAsync<T>(IEditable<T> editable, EditableContext context, IModalService modalService, Func<T, bool, Task> result)
        {
            context.ForCreate = true;
            if (context.Target == null) context.Target = editable.CreateNew(context);
            if (!await EditableHelper.CallEvent(editable, EditableEventType.CREATE, context)) return;
            var opts = editable.GetOptions(context);
            await modalService.EditableAsync<T>(opts.CreateTitle, opts.CreateDescription, context, async (write, item) =>
            {
                if (result != null) await result(item, write);
                return true;
            });
        }

        /// <summary>Saves the target: the SAVE event may veto; a persistable target is stored; then SAVED.</summary>
        public virtual async Task<bool> SaveAsync<T>(IEditable<T> editable, EditableContext context)
        {
            if (!await EditableHelper.CallEvent(editable, EditableEventType.SAVE, context)) return false;
            if (context.Target is IPersistable p) PersistableHelper.Save(p);
            await EditableHelper.CallEvent(editable, EditableEventType.SAVED, context);
            return true;
        }

        /// <summary>The editor of a field; onChange also gets the field.</summary>
        public RenderFragment RenderFieldEditor(EditableFieldInfo field, IEditable editable, EditableContext editableContext, Func<ValueChangeEventArgs<object>, EditableFieldInfo, Task> onChange, Func<Task> afterChange, object attributesObject = null)
            => RenderFieldEditor(field, editable, editableContext, e => onChange(e, field), afterChange, attributesObject);

        /// <summary>The editor of a field: a plain Bootstrap form group (label, input, description).</summary>
        public virtual RenderFragment RenderFieldEditor(EditableFieldInfo field, IEditable editable, EditableContext editableContext, Func<ValueChangeEventArgs<object>, Task> onChange, Func<Task> afterChange, object attributesObject = null)
        {
            if (field == null) throw new ArgumentNullException(nameof(field));
            async Task change(object value)
            {
                var e = new ValueChangeEventArgs<object>(value);
                if (onChange != null) await onChange(e);
                if (e.Cancel) return;
                field.SetValue(editableContext?.Target, e.Value);
                if (afterChange != null) await afterChange();
            }
            return b =>
            {
                if (field.EditFieldType == EditFieldType.Hidden) return;
                var value = field.GetValue(editableContext?.Target);
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "form-group editable-field editable-field-" + field.Name?.ToLowerInvariant());
                b.OpenElement(2, "label");
                b.AddContent(3, field.Title);
                b.CloseElement();
                switch (field.EditFieldType)
                {
                    case EditFieldType.Custom:
                        b.AddContent(4, RenderCustomControl(editable, field, editableContext, e => change(e.Value)));
                        break;
                    case EditFieldType.None:
                    case EditFieldType.TextArea:
                    case EditFieldType.HtmlText:
                        b.OpenElement(5, "div");
                        b.AddAttribute(6, "class", "form-control-plaintext");
                        var text = field.DisplayTemplate != null ? field.FormatTemplate(editableContext?.Target, field.DisplayTemplate) : value?.ToString();
                        if (field.EditFieldType == EditFieldType.HtmlText) b.AddMarkupContent(7, text); else b.AddContent(7, text);
                        b.CloseElement();
                        break;
                    case EditFieldType.YesNo:
                        b.OpenElement(8, "input");
                        b.AddAttribute(9, "type", "checkbox");
                        b.AddAttribute(10, "checked", value is true);
                        b.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => change(e.Value is bool v ? v : bool.TryParse(e.Value?.ToString(), out var p) && p)));
                        b.CloseElement();
                        break;
                    case EditFieldType.Memo:
                    case EditFieldType.Html:
                        b.OpenElement(12, "textarea");
                        b.AddAttribute(13, "class", "form-control");
                        b.AddAttribute(14, "rows", "5");
                        b.AddAttribute(15, "value", value?.ToString());
                        b.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => change(e.Value)));
                        b.CloseElement();
                        break;
                    case EditFieldType.FixedList:
                        b.OpenElement(17, "select");
                        b.AddAttribute(18, "class", "form-control");
                        var items = field.GetSelectItems(editableContext?.Target, field, null).ToList();
                        b.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                            change(items.FirstOrDefault(it => it.Value?.ToString() == e.Value?.ToString())?.Value)));
                        if (field.AllowNull)
                        {
                            b.OpenElement(20, "option");
                            b.AddAttribute(21, "value", "");
                            b.CloseElement();
                        }
                        foreach (var item in items)
                        {
                            b.OpenElement(22, "option");
                            b.AddAttribute(23, "value", item.Value?.ToString());
                            b.AddAttribute(24, "selected", Equals(item.Value, value));
                            b.AddContent(25, item.Title);
                            b.CloseElement();
                        }
                        b.CloseElement();
                        break;
                    default:
                        b.OpenElement(26, "input");
                        b.AddAttribute(27, "class", "form-control");
                        b.AddAttribute(28, "type", field.EditFieldType switch
                        {
                            EditFieldType.Password => "password",
                            EditFieldType.Email => "email",
                            EditFieldType.URL => "url",
                            EditFieldType.Int or EditFieldType.Float => "number",
                            EditFieldType.Date1 => "date",
                            EditFieldType.Date2 => "datetime-local",
                            EditFieldType.File => "text",
                            _ => "text",
                        });
                        b.AddAttribute(29, "value", value is DateTime d ? d.ToString(field.EditFieldType == EditFieldType.Date2 ? "yyyy-MM-ddTHH:mm" : "yyyy-MM-dd") : value?.ToString());
                        b.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => change(e.Value)));
                        b.CloseElement();
                        break;
                }
                if (!string.IsNullOrEmpty(field.Description))
                {
                    b.OpenElement(31, "small");
                    b.AddAttribute(32, "class", "form-text text-muted");
                    b.AddContent(33, field.Description);
                    b.CloseElement();
                }
                b.CloseElement();
            };
        }

        /// <summary>The registered control service of the field's control type, if any.</summary>
        protected ICustomEditableControl findControlService(EditableFieldInfo field)
            => string.IsNullOrEmpty(field?.CustomEditType) ? null : registeredControls?.Get(field.CustomEditType);

        static readonly ConcurrentDictionary<string, (Type type, EditableControlAttribute attribute)> controlComponents = new();
        static int scannedAssemblies = 0;

        /// <summary>The component marked [EditableControl] for the control type in the loaded assemblies.</summary>
        public static (Type type, EditableControlAttribute attribute) FindControlComponent(string controlType)
        {
            if (string.IsNullOrEmpty(controlType)) return default;
            if (controlComponents.TryGetValue(controlType, out var found)) return found;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length != scannedAssemblies)
            {
                scannedAssemblies = assemblies.Length;
                foreach (var asm in assemblies.Where(a => !a.IsDynamic))
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types.Where(t => !t.IsAbstract && typeof(IComponent).IsAssignableFrom(t)))
                        foreach (var a in t.GetCustomAttributes<EditableControlAttribute>(false).Where(a => !string.IsNullOrEmpty(a.ControlType)))
                            controlComponents.AddOrUpdate(a.ControlType, (t, a), (k, old) => old.attribute.Order >= a.Order && old.type != t ? old : (t, a));
                }
            }
            return controlComponents.TryGetValue(controlType, out found) ? found : default;
        }

        public virtual EditableControlRenderType GetCustomControlRenderType(IEditable editable, EditableFieldInfo field, EditableContext editableContext)
        {
            var service = findControlService(field);
            if (service != null) return service.GetRenderType(editable, field, editableContext?.Target);
            return FindControlComponent(field?.CustomEditType).attribute?.ControlRender ?? EditableControlRenderType.None;
        }

        /// <summary>Renders the control of a Custom field: a registered control service, else the [EditableControl] component.</summary>
        public virtual RenderFragment RenderCustomControl(IEditable editable, EditableFieldInfo field, EditableContext editableContext, Func<ValueChangeEventArgs<object>, Task> onChange)
        {
            var service = findControlService(field);
            if (service != null) return service.Render(editable, field, editableContext, onChange);
            var (type, attribute) = FindControlComponent(field?.CustomEditType);
            if (type == null)
                return b =>
                {
                    b.OpenElement(0, "div");
                    b.AddAttribute(1, "class", "alert alert-danger");
                    b.AddContent(2, $"Editor '{field?.CustomEditType}' is not available.");
                    b.CloseElement();
                };
            RenderFragment control = b =>
            {
                b.OpenComponent(0, type);
                var parameters = new Dictionary<string, object>();
                void param(string name, Func<Type, object> value)
                {
                    var pi = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (pi?.GetCustomAttribute<ParameterAttribute>() != null)
                        parameters[name] = value(pi.PropertyType);
                }
                param("Editable", t => editable);
                param("Field", t => field);
                param("EditableContext", t => editableContext);
                // Options that are an instance of the control itself (WithEditor<TControl>(configure)) give their parameter values.
                if (field.CustomEditParam != null && field.CustomEditParam.GetType() == type)
                {
                    foreach (var pi in type.GetProperties().Where(p => p.GetCustomAttribute<ParameterAttribute>() != null && p.CanRead))
                    {
                        var v = pi.GetValue(field.CustomEditParam);
                        if (v != null && !(v is Delegate) && !(v.GetType().IsValueType && v.Equals(Activator.CreateInstance(v.GetType()))))
                            parameters[pi.Name] = v;
                    }
                }
                else
                    param("ControlParam", t => field.CustomEditParam);
                param("OnChange", t => t == typeof(EventCallback<ValueChangeEventArgs<object>>)
                    ? EventCallback.Factory.Create(this, onChange) : (object)onChange);
                b.AddMultipleAttributes(1, parameters);
                b.CloseComponent();
            };
            if (attribute.ControlRender != EditableControlRenderType.Modal) return control;
            // A control of its own dialog: the field shows its value and a button that opens the dialog.
            async Task open()
            {
                var modalService = serviceProvider.GetRequiredService<IModalService>();
                var dialog = modalService.CreateDialog();
                dialog.ModalOptions = new ModalOptions { Title = field.Title, Buttons = ModalButton.GetButtons(ModalButtonType.Close) };
                dialog.Content = control;
                await modalService.ShowDialogAsync(dialog);
            }
            return b =>
            {
                var target = editableContext?.Target;
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "form-group editable-field editable-field-" + field.Name?.ToLowerInvariant());
                b.OpenElement(2, "label");
                b.AddContent(3, field.Title);
                b.CloseElement();
                b.OpenElement(4, "div");
                b.AddAttribute(5, "class", "input-group");
                b.OpenElement(6, "input");
                b.AddAttribute(7, "class", "form-control");
                b.AddAttribute(8, "readonly", true);
                b.AddAttribute(9, "value", field.DisplayTemplate != null ? field.FormatTemplate(target, field.DisplayTemplate) : field.GetValue(target)?.ToString());
                b.CloseElement();
                b.OpenElement(10, "button");
                b.AddAttribute(11, "type", "button");
                b.AddAttribute(12, "class", "btn btn-secondary");
                b.AddAttribute(13, "onclick", EventCallback.Factory.Create(this, open));
                b.AddContent(14, "Upravit");
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            };
        }
    }
}
