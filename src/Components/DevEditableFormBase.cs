/*
 * Abstract base for editable admin forms: it injects the editable service and requires each
 * subclass to supply asynchronous validation, while its lifecycle overrides only call the base.
 */
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;

namespace Elvavex.BlazorAdmin.Components;

public abstract class DevEditableFormBase<T> : ComponentBase, IDevEditableForm
{
    [Inject]
    protected EditableService editableService { get; set; } = null!;

    public abstract Task<bool> Validate();

    protected override void OnInitialized() => base.OnInitialized();
    protected override void OnParametersSet() => base.OnParametersSet();
    protected override void OnAfterRender(bool firstRender) => base.OnAfterRender(firstRender);
}
