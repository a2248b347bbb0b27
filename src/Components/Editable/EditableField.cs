/*
 * Renders one editable property of Target: it finds the field whose name matches the Property
 * expression among those the injected IEditable<TItem> offers, then sets Field, Editable and
 * EditableContext before base parameter handling runs.
 */
using Elvavex.Persistency;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Microsoft.AspNetCore.Components;
using System.Linq.Expressions;
using System.Reflection;

namespace Elvavex.BlazorAdmin.Components.Editable;

public class EditableField<TItem> : EditableFieldBase
{
	[Parameter] public TItem Target { get; set; }
	[Parameter] public Expression<Func<TItem, object>> Property { get; set; }

	[Inject] protected IEditable<TItem> editable { get; set; }

	protected override async Task OnParametersSetAsync()
	{
		// True for a dummy persistable; for a non-persistable Target, true only when Target is
		// null.
		bool forCreate = (Target as IPersistable)?.IsDummy ?? Target == null;
		// An already set Field is kept, so later changes to Property don't re-resolve it.
		Field ??= editable.GetFields(new EditableContext(Target, null, forCreate))
						  .FirstOrDefault(it => it.Name == Elvavex.Helpers.ReflectionHelper.GetPropertyName<TItem, object>(Property));

		Editable = editable;
		// Kept from a previous render while it still wraps Target.
		if (EditableContext == null || !ReferenceEquals(EditableContext.Target, Target)) EditableContext = new EditableContext(Target);
		// Runs last so the base sees all three values.
		await base.OnParametersSetAsync();
	}
}
