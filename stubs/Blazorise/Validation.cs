// Stand-in for Blazorise: Validations, Validation, ValidationError and ValidatorEventArgs (inputs inside a Validation report their value to it).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public class ValidatorEventArgs : EventArgs
{
    public ValidatorEventArgs(object value) => Value = value;
    public object Value { get; }
    public ValidationStatus Status { get; set; }
    public string ErrorText { get; set; }
    public IEnumerable<string> MemberNames { get; set; }
}

/// <summary>Holds the Validation components below it; ValidateAll runs each of them.</summary>
public class Validations : BaseComponent
{
    private readonly List<Validation> validations = new();

    internal void Register(Validation v) { if (!validations.Contains(v)) validations.Add(v); }
    internal void Unregister(Validation v) => validations.Remove(v);

    /// <summary>Runs every validator with its input's current value; true when none reports an error.</summary>
    public bool ValidateAll()
    {
        var ok = true;
        foreach (var v in validations.ToList())
            if (v.Validate() == ValidationStatus.Error) ok = false;
        return ok;
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<CascadingValue<Validations>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", ChildContent);
        b.CloseComponent();
    }
}

/// <summary>Validates the value of the input inside it whenever that input changes it, and on ValidateAll.</summary>
public class Validation : BaseComponent, IDisposable
{
    [Parameter] public Action<ValidatorEventArgs> Validator { get; set; }
    [CascadingParameter] public Validations ParentValidations { get; set; }

    private object value;

    public ValidationStatus Status { get; private set; }
    public string ErrorText { get; private set; }
    public IEnumerable<string> MemberNames { get; private set; }

    protected override void OnInitialized() => ParentValidations?.Register(this);

    /// <summary>The input's current value, reported without validating (on render).</summary>
    internal void SetValue(object v) => value = v;

    /// <summary>The user changed the value: validate it.</summary>
    internal void NotifyValueChanged(object v)
    {
        value = v;
        Validate();
    }

    public ValidationStatus Validate()
    {
        var args = new ValidatorEventArgs(value);
        Validator?.Invoke(args);
        var changed = args.Status != Status || args.ErrorText != ErrorText;
        Status = args.Status;
        ErrorText = args.ErrorText;
        MemberNames = args.MemberNames;
        if (changed) _ = InvokeAsync(StateHasChanged);
        return Status;
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<CascadingValue<Validation>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "ChildContent", ChildContent);
        b.CloseComponent();
    }

    public void Dispose() => ParentValidations?.Unregister(this);
}

/// <summary>Shows the error text (or its own content) while the enclosing Validation reports an error.</summary>
public class ValidationError : BaseComponent
{
    [CascadingParameter] public Validation ParentValidation { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (ParentValidation?.Status != ValidationStatus.Error) return;
        b.OpenElement(0, "div");
        AddRootAttributes(b, 1, "invalid-feedback d-block");
        if (ChildContent != null) b.AddContent(4, ChildContent);
        else b.AddContent(5, ParentValidation.ErrorText);
        b.CloseElement();
    }
}
