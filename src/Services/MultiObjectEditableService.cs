/*
 * A custom editor control with the key "MultiObject". Render takes the field's custom parameter,
 * either as an IMultiObjectEditorOptions object or as JSON deserialized into one. It then renders
 * a MultiObjectEditor closed over the item type the options give. The editor receives the
 * editable, field, context, raw parameter and an OnChange callback. The control renders as a form
 * control, with priority 50.
 */
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components;
using System;
using System.Text.Json;
using Elvavex.Common;
using Elvavex.Helpers;
using Elvavex.BlazorAdmin.Components.Editable;
using Elvavex.Web.Components;
using Elvavex.Web.Models;

namespace Elvavex.BlazorAdmin.Services
{
    public class MultiObjectEditableService : ICustomEditableControl, IKeyService<string>
    {
        public string Key => "MultiObject";

        public RenderFragment Render(IEditable editable, EditableFieldInfo field, EditableContext editableContext, Func<ValueChangeEventArgs<object>, System.Threading.Tasks.Task> onChange)
        {
            return builder =>
            {
                IMultiObjectEditorOptions opts;
                // An options object is used as it is. Anything else is cast to string and parsed,
                // so a value of another type also fails inside the try.
                if (field.CustomEditParam is IMultiObjectEditorOptions) opts = (IMultiObjectEditorOptions)field.CustomEditParam; else
                {
                    try
                    {
                        opts = (JsonHelper.DeserializeDerived<IMultiObjectEditorOptions>((string)field.CustomEditParam));
                    }
                    catch (Exception ex)
                    {
                        // A parse or cast error is rethrown with the service's type name, and the
                        // original is kept as the inner exception.
                        throw new Exception($"Invalid configuration for {this.GetType().Name}: {ex.Message}.", ex);
                    }
                }

                var itemType = opts.GetItemType();
                // The generic editor type is built at run time, because only the options know the
                // item type.
                var editorType = typeof(MultiObjectEditor<>).MakeGenericType(itemType);

                builder.OpenComponent(0, editorType);
                builder.AddAttribute(1, nameof(MultiObjectEditor<object>.Editable), editable);
                builder.AddAttribute(2, nameof(MultiObjectEditor<object>.Field), field);
                builder.AddAttribute(3, nameof(MultiObjectEditor<object>.EditableContext), editableContext);
                // ControlParam gets the original parameter, string or object, not the parsed
                // options.
                if (field?.CustomEditParam != null) builder.AddAttribute(4, nameof(MultiObjectEditor<object>.ControlParam), field.CustomEditParam);
                builder.AddAttribute(5, "OnChange", EventCallback.Factory.Create(this, onChange));
                builder.CloseComponent();
            };
        }

        public virtual EditableControlRenderType GetRenderType(IEditable editable, EditableFieldInfo field, object target)
        {
            return EditableControlRenderType.FormControl;
        }

        public virtual int Priority => 50;

        public int CompareKey(string compareTo)
        {
            // Compares the key with the culture-sensitive string comparison, where 0 means a
            // match.
            return this.Key.CompareTo(compareTo);
        }

        public MultiObjectEditableService()
        {
        }
    }
}
