using Elvavex.Web;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;

namespace Elvavex.BlazorAdmin.Models
{
    /// <summary>
    /// One window shown by ModalBase: its options, its content or edit form, and the callback that
    /// decides whether a button may close it.
    /// </summary>
    public class ModalWindow : IModalWindow
    {
        public IModalService ModalService { get; set; }
        public ModalOptions ModalOptions { get; set; }
        public RenderFragment Content { get; set; }
        public object TargetModel { get; set; }
        public Func<ModalButtonType, object, Task<bool>> Result { get; set; }
        public Dictionary<string, object> State { get; set; }

        internal Func<object> getResultModel;
        internal IEditable editable;
        internal EditableContext context;
        internal EditableOptions editableOptions;
        internal bool editableIsCreate;
        internal RenderFragment editableRender;
    }
}
