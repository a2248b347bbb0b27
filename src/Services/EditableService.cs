/*
 * Renders the editor for one editable field as an EditableFieldBase component, overriding the base
 * editable service. The fragment captures the field, the edited object, the context and both
 * callbacks. It wraps the callbacks as EventCallbacks bound to this service. The constructor
 * forwards its dependencies to the base class.
 */
using Elvavex.BlazorAdmin.Components.Editable;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;
using System.Reflection;

namespace Elvavex.BlazorAdmin.Services
{
    public class EditableService : Elvavex.Web.Services.EditableService
    {
        public EditableService(IServiceProvider serviceProvider, Common.KeyDependencyFactory<ICustomEditableControl, string> registeredControls, EditableServiceOptions options) : base(serviceProvider, registeredControls, options)
        {
        }

        public override RenderFragment RenderFieldEditor(EditableFieldInfo field, IEditable? editable, EditableContext editableContext, Func<ValueChangeEventArgs<object>, Task> onChange, Func<Task>? afterChange, object? attributesObject = null)
        {
            // The field is checked eagerly, so a null field throws here rather than later when the
            // fragment renders.
            if (field == null) throw new ArgumentNullException(nameof(field));

            void render(RenderTreeBuilder b)
            {
                b.OpenComponent<EditableFieldBase>(1);
                b.AddAttribute(2, nameof(EditableFieldBase.Field), field);
                b.AddAttribute(3, nameof(EditableFieldBase.Editable), editable);
                b.AddAttribute(4, nameof(EditableFieldBase.EditableContext), editableContext);
                b.AddAttribute(5, nameof(EditableFieldBase.OnChange), EventCallback.Factory.Create<ValueChangeEventArgs<object>>(this, onChange));
                b.AddAttribute(6, nameof(EditableFieldBase.AfterChange), EventCallback.Factory.Create(this, afterChange));
                // Each public property of attributesObject becomes an extra attribute, read by
                // reflection when the fragment renders. For example, new { Disabled = true } adds
                // Disabled=true.
                if (attributesObject != null)
                    b.AddMultipleAttributes(7, attributesObject.GetType().GetProperties().ToDictionary(pi => pi.Name, pi => pi.GetValue(attributesObject)));
                b.CloseComponent();

            }
            return render;
        }

         
    }
}
