// Stand-in for the framework: the editable model (editables, their context, options, events and custom actions).
using Microsoft.AspNetCore.Components;
using Elvavex.Persistency;

namespace Elvavex.Web.Models
{
    /// <summary>Describes how objects of one type are edited: fields, options, actions.</summary>
    public interface IEditable
    {
        Type TargetType { get; }
        IEnumerable<EditableFieldInfo> GetFields(EditableContext context);
        /// <summary>Fields shown as columns of a list.</summary>
        IEnumerable<EditableFieldInfo> ListFields(EditableContext context);
        EditableOptions GetOptions(EditableContext context);
        IEnumerable<IEditableAction> GetCustomActions(EditableContext context);
        object CreateNew(EditableContext context);
        /// <summary>Called after something the target holds (e.g. its items) has changed.</summary>
        void RefreshTarget(EditableContext context);
        /// <summary>Called around saving; returning false from SAVE cancels the save.</summary>
        Task<bool> OnEventAsync(EditableEventType eventType, EditableContext context);
    }

    public interface IEditable<T> : IEditable
    {
    }

    public enum EditableEventType
    {
        CREATE,
        SAVE,
        SAVED,
        DELETE,
    }

    public static class EditableHelper
    {
        /// <summary>Raises an event on the editable; true when there is none to ask.</summary>
        public static Task<bool> CallEvent(IEditable editable, EditableEventType eventType, EditableContext context)
            => editable == null ? Task.FromResult(true) : editable.OnEventAsync(eventType, context);
    }

    /// <summary>What is edited and for what: the target, module, create or edit, the dialog it is in.</summary>
    public class EditableContext
    {
        public EditableContext() { }

        /// <summary>With forCreate null, a persistable target is being created while it is a dummy.</summary>
        public EditableContext(object target, string moduleKey = null, bool? forCreate = null, Func<object> getAdminContext = null)
        {
            Target = target;
            ModuleKey = moduleKey;
            ForCreate = forCreate ?? (target as IPersistable)?.IsDummy ?? false;
            GetAdminContext = getAdminContext;
        }

        public EditableContext(object target, bool isNew, Func<object> getAdminContext = null)
            : this(target, null, isNew, getAdminContext)
        {
        }

        public object Target { get; set; }
        public string ModuleKey { get; set; }
        public bool ForCreate { get; set; }
        public EditableContext ParentContext { get; set; }
        /// <summary>Gives the object the editing happens in (e.g. the front request service).</summary>
        public Func<object> GetAdminContext { get; set; }
        public IModalWindow ModalWindow { get; set; }
        /// <summary>Validation of the whole form, set by the form that shows the fields.</summary>
        public Func<Task<bool>> OnValidate { get; set; }

        public Task<bool> Validate() => OnValidate == null ? Task.FromResult(true) : OnValidate();

        public T GetTarget<T>() => Target is T t ? t : default;

        /// <summary>The target as T; when there is none and an editable is given, a new one from it.</summary>
        public T GetTarget<T>(IEditable editable)
        {
            if (Target == null && editable != null && ForCreate)
                Target = editable.CreateNew(this);
            return GetTarget<T>();
        }
    }

    public class EditableOptions
    {
        public string EditTitle { get; set; }
        public string EditDescription { get; set; }
        public string CreateTitle { get; set; }
        public string CreateDescription { get; set; }
        /// <summary>Heading of the list of the targets.</summary>
        public string GridTitle { get; set; }
        public string GridDescription { get; set; }
        /// <summary>Each change is saved at once (when the editable service allows it too).</summary>
        public bool AllowAutosave { get; set; } = true;
        public bool AllowPopupCreate { get; set; } = true;
        public bool AllowDelete { get; set; } = true;
        /// <summary>Renders the editor instead of the standard form.</summary>
        public Func<EditableContext, EditableOptions, RenderFragment> OnEditableRender { get; set; }
        /// <summary>The question asked before the target is deleted.</summary>
        public Func<EditableContext, string> OnGetDeleteConfirm { get; set; }
    }

    /// <summary>An extra action offered for the edited target.</summary>
    public interface IEditableAction
    {
        string Title { get; }
        /// <summary>When set, the question confirmed before the action runs.</summary>
        string Confirm { get; }
        Func<EditableActionEventArgs, Task> Action { get; }
    }

    public class EditableAction : IEditableAction
    {
        public string Title { get; set; }
        public string Confirm { get; set; }
        public Func<EditableActionEventArgs, Task> Action { get; set; }

        public EditableAction() { }

        public EditableAction(string title, Func<EditableActionEventArgs, Task> action, string confirm = null)
        {
            Title = title;
            Action = action;
            Confirm = confirm;
        }
    }

    /// <summary>An action that is a link.</summary>
    public class EditableLinkAction : EditableAction
    {
        public string Url { get; set; }
        public string Target { get; set; }

        public EditableLinkAction() { }

        public EditableLinkAction(string title, string url, string target = null)
        {
            Title = title;
            Url = url;
            Target = target;
        }
    }

    public class EditableActionEventArgs : EventArgs
    {
        public IModalWindow ModalWindow { get; set; }
        public ModalOptions ModalOptions { get; set; }
        /// <summary>The edited object; an action may replace it.</summary>
        public object Target { get; set; }
        /// <summary>How the window should close after the action (Create closes it).</summary>
        public ModalButtonType ModalResult { get; set; } = ModalButtonType.Close;
    }

    namespace Editable
    {
        /// <summary>Marks an editor of labels.</summary>
        public interface ILabelEditor
        {
        }
    }
}
