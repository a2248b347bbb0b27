// Stand-in for the framework: the bases of the field editors that the editable form renders for custom control types.
using System.Reflection;
using System.Text.Json;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Elvavex.Web.Components
{
    /// <summary>
    /// A field editor: it reads and writes the value of Field on the edited target, or, without a
    /// field, a value the subclass finds itself. Each write goes through OnChange (which may
    /// cancel it), then AfterChange.
    /// </summary>
    public abstract class EditableComponentBase : ComponentBase
    {
        [Parameter] public EditableFieldInfo Field { get; set; }
        [Parameter] public IEditable Editable { get; set; }
        [Parameter] public EditableContext EditableContext { get; set; }
        /// <summary>The editor's options: the options object itself or its JSON.</summary>
        [Parameter] public object ControlParam { get; set; }
        [Parameter] public EventCallback<ValueChangeEventArgs<object>> OnChange { get; set; }
        [Parameter] public EventCallback<ValueChangeEventArgs<object>> AfterChange { get; set; }
        [Parameter] public Action<IValidatorEventArgs> OnValidation { get; set; }

        [Inject] protected IModalService modalService { get; set; }
        [Inject] protected EditableService editableService { get; set; }
        [Inject] protected IJSRuntime jsRuntime { get; set; }

        /// <summary>The edited object.</summary>
        public object Target => EditableContext?.Target;

        /// <summary>The options as T; null when there are none or they are of another type.</summary>
        public T GetControlParam<T>()
        {
            var param = ControlParam ?? Field?.CustomEditParam;
            if (param is T typed) return typed;
            if (param is string json && !string.IsNullOrWhiteSpace(json))
            {
                try { return JsonSerializer.Deserialize<T>(json); }
                catch (JsonException) { }
            }
            return default;
        }

        protected T getValue<T>() => Field != null ? Field.GetValue<T>(Target) : getNonFieldValue<T>();

        protected async Task setValue(object value)
        {
            var args = new ValueChangeEventArgs<object>(value);
            await OnChange.InvokeAsync(args);
            if (args.Cancel) return;
            if (Field != null) Field.SetValue(Target, args.Value);
            else setNonFieldValue(args.Value);
            await AfterChange.InvokeAsync(args);
        }

        /// <summary>Reads the value when the editor has no field.</summary>
        protected abstract T getNonFieldValue<T>();

        /// <summary>Writes the value when the editor has no field.</summary>
        protected abstract void setNonFieldValue(object value);
    }

    /// <summary>
    /// A field editor over a content item or any object: without a field the value is the
    /// property PropertyName of the target.
    /// </summary>
    public abstract class EditableContentComponentBase : EditableComponentBase
    {
        [Inject] protected FrontRequestInfoService frontRequestInfoService { get; set; }

        /// <summary>True when the signed-in user is a system admin.</summary>
        protected bool isSysadmin => frontRequestInfoService.GetState()?.IsSysAdmin ?? false;

        /// <summary>The site of the edited item (its SiteName), else the site of the shown page, else "base".</summary>
        protected Site site;

        protected override void OnParametersSet()
        {
            site = findSite();
            base.OnParametersSet();
        }

        private Site findSite()
        {
            var name = (Target as ISitePersistable)?.SiteName ?? Target?.GetType().GetProperty("SiteName")?.GetValue(Target) as string;
            if (string.IsNullOrEmpty(name)) return frontRequestInfoService.GetSite() ?? new Site("base").AsActual() ?? new Site("base");
            return new Site(name).AsActual() ?? new Site(name);
        }

        /// <summary>The edited item, when it is persisted.</summary>
        public IPersistable Content => Target as IPersistable;

        /// <summary>The name of the edited property.</summary>
        public virtual string PropertyName => Field?.Name;

        /// <summary>The name of the edited object's type.</summary>
        public string ObjectName => Target is ContentBase content && !string.IsNullOrEmpty(content.SchemaName) ? content.SchemaName : Target?.GetType().Name;

        /// <summary>The current value of the property (the text in the default language).</summary>
        public object DefaultValue => getValue<object>();

        protected override T getNonFieldValue<T>()
        {
            if (Target == null || string.IsNullOrEmpty(PropertyName)) return default;
            var value = propertyInfo()?.GetValue(Target);
            return value is T typed ? typed : default;
        }

        protected override void setNonFieldValue(object value)
        {
            if (Target == null || string.IsNullOrEmpty(PropertyName)) return;
            propertyInfo()?.SetValue(Target, value);
        }

        private PropertyInfo propertyInfo() => Target.GetType().GetProperty(PropertyName, BindingFlags.Public | BindingFlags.Instance);
    }
}
