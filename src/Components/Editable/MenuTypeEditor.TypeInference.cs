/*
 * Generic helpers that the Razor-compiled MenuTypeEditor calls so that C# infers TItem from the
 * arguments, which a component tag alone cannot do. Each helper opens one EditableField<TItem>,
 * sets its parameters and closes it. The first two have the same body, shared through
 * createEditableField. The third sets only Target and a Property expression. The caller passes in
 * the sequence numbers, so each frame keeps the numbers of its place in the markup, which the
 * Blazor diff uses to match frames between renders.
 */
using Elvavex.BlazorAdmin.Components.Editable;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq.Expressions;

namespace __Blazor.Elvavex.BlazorAdmin.Components.Editable.MenuTypeEditor
{
    /// <summary>
    /// The Razor compiler's helpers for MenuTypeEditor: they open EditableField&lt;TItem&gt; with TItem
    /// inferred from the target.
    /// </summary>
    internal static class TypeInference
    {
        public static void CreateEditableField_0<TItem>(RenderTreeBuilder __builder, int seq, int __seq0, IEditable __arg0, int __seq1, EditableFieldInfo __arg1, int __seq2, TItem __arg2, int __seq3, EventCallback __arg3)
            => createEditableField(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3);

        public static void CreateEditableField_1<TItem>(RenderTreeBuilder __builder, int seq, int __seq0, IEditable __arg0, int __seq1, EditableFieldInfo __arg1, int __seq2, TItem __arg2, int __seq3, EventCallback __arg3)
            => createEditableField(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3);

        /// <summary>
        /// TItem is inferred from both the target and the lambda's parameter, so the two must agree
        /// or the call does not compile.
        /// </summary>
        public static void CreateEditableField_2<TItem>(RenderTreeBuilder __builder, int seq, int __seq0, TItem __arg0, int __seq1, Expression<Func<TItem, object>> __arg1)
        {
            __builder.OpenComponent<EditableField<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, "Target", __arg0);
            __builder.AddComponentParameter(__seq1, "Property", __arg1);
            __builder.CloseComponent();
        }

        /// <summary>
        /// The names passed here must match EditableField's [Parameter] properties; a name with no
        /// matching property makes the renderer throw when it sets the parameters.
        /// </summary>
        static void createEditableField<TItem>(RenderTreeBuilder __builder, int seq, int __seq0, IEditable __arg0, int __seq1, EditableFieldInfo __arg1, int __seq2, TItem __arg2, int __seq3, EventCallback __arg3)
        {
            __builder.OpenComponent<EditableField<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, "Editable", __arg0);
            __builder.AddComponentParameter(__seq1, "Field", __arg1);
            __builder.AddComponentParameter(__seq2, "Target", __arg2);
            __builder.AddComponentParameter(__seq3, "AfterChange", __arg3);
            __builder.CloseComponent();
        }
    }
}
