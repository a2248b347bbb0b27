// Stand-in for Blazorise: the plain layout components (grid, card, field, addons, table, alert, progress, text, tooltip), Bootstrap 4 markup.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public class Row : ElementComponent { protected override string OwnClasses => "row"; }
public class Column : ElementComponent { protected override string OwnClasses => "col"; }

public class Card : ElementComponent { protected override string OwnClasses => "card"; }
public class CardHeader : ElementComponent { protected override string OwnClasses => "card-header"; }
public class CardBody : ElementComponent { protected override string OwnClasses => "card-body"; }
public class CardTitle : ElementComponent { protected override string Tag => "h5"; protected override string OwnClasses => "card-title"; }
public class CardSubtitle : ElementComponent { protected override string Tag => "h6"; protected override string OwnClasses => "card-subtitle mb-2 text-muted"; }

public class Field : ElementComponent
{
    [Parameter] public bool Horizontal { get; set; }
    [Parameter] public IFluentColumn ColumnSize { get; set; }
    protected override string OwnClasses => Classes("form-group", Horizontal ? "row" : null, ColumnSize?.Class);
}

public class FieldLabel : ElementComponent
{
    [Parameter] public IFluentColumn ColumnSize { get; set; }
    protected override string Tag => "label";
    protected override string OwnClasses => Classes(ColumnSize != null ? "col-form-label" : null, ColumnSize?.Class);
}

public class FieldBody : ElementComponent
{
    [Parameter] public IFluentColumn ColumnSize { get; set; }
    protected override string OwnClasses => ColumnSize?.Class;
}

public class FieldHelp : ElementComponent { protected override string Tag => "small"; protected override string OwnClasses => "form-text text-muted"; }
public class Label : ElementComponent { protected override string Tag => "label"; protected override string OwnClasses => null; }

public class Addons : ElementComponent { protected override string OwnClasses => "input-group"; }

/// <summary>Start/End become input-group-prepend/-append; Body puts its content straight into the input group.</summary>
public class Addon : BaseComponent
{
    [Parameter] public AddonType AddonType { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (AddonType == AddonType.Body)
        {
            b.AddContent(0, ChildContent);
            return;
        }
        b.OpenElement(1, "div");
        AddRootAttributes(b, 2, AddonType == AddonType.Start ? "input-group-prepend" : "input-group-append");
        b.AddContent(5, ChildContent);
        b.CloseElement();
    }
}

public class AddonLabel : ElementComponent { protected override string Tag => "span"; protected override string OwnClasses => "input-group-text"; }
public class Text : ElementComponent { protected override string Tag => "span"; protected override string OwnClasses => null; }

public class Table : ElementComponent { protected override string Tag => "table"; protected override string OwnClasses => "table"; }
public class TableHeader : ElementComponent { protected override string Tag => "thead"; protected override string OwnClasses => null; }
public class TableBody : ElementComponent { protected override string Tag => "tbody"; protected override string OwnClasses => null; }
public class TableRow : ElementComponent { protected override string Tag => "tr"; protected override string OwnClasses => null; }
public class TableHeaderCell : ElementComponent { protected override string Tag => "th"; protected override string OwnClasses => null; }
public class TableRowCell : ElementComponent { protected override string Tag => "td"; protected override string OwnClasses => null; }

public class Alert : BaseComponent
{
    [Parameter] public Color Color { get; set; }

    /// <summary>
    /// Blazorise's Alert stays hidden unless its Visible parameter is set. This stub has no Visible
    /// parameter and always renders the alert.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "role", "alert");
        AddRootAttributes(b, 2, Classes("alert", Color.Name() is string c ? "alert-" + c : null));
        b.AddContent(5, ChildContent);
        b.CloseElement();
    }
}

public class Progress : ElementComponent { protected override string OwnClasses => "progress"; }

/// <summary>A bar filled to Value between Min and Max; a null Value shows a striped, animated full bar (work of unknown length).</summary>
public class ProgressBar : BaseComponent
{
    [Parameter] public int? Value { get; set; }
    [Parameter] public int Min { get; set; }
    [Parameter] public int Max { get; set; } = 100;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        double percent = 100;
        if (Value != null)
            percent = Max > Min ? Math.Clamp((Value.Value - Min) * 100.0 / (Max - Min), 0, 100) : 0;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "role", "progressbar");
        b.AddAttribute(2, "aria-valuemin", Min);
        b.AddAttribute(3, "aria-valuemax", Max);
        if (Value != null) b.AddAttribute(4, "aria-valuenow", Value.Value);
        var width = "width: " + percent.ToString("0.##", CultureInfo.InvariantCulture) + "%;";
        b.AddAttribute(5, "style", string.IsNullOrEmpty(Style) ? width : width + " " + Style);
        var cls = Classes("progress-bar", Value == null ? "progress-bar-striped progress-bar-animated" : null, Margin?.Class, Class);
        b.AddAttribute(6, "class", cls);
        if (Attributes != null) b.AddMultipleAttributes(7, Attributes);
        b.AddContent(8, ChildContent);
        b.CloseElement();
    }
}

/// <summary>Shows Text as the native tooltip (title) of its content.</summary>
public class Tooltip : BaseComponent
{
    [Parameter] public string Text { get; set; }
    [Parameter] public Placement Placement { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "title", Text);
        b.AddAttribute(2, "data-toggle", "tooltip");
        b.AddAttribute(3, "data-placement", Placement.ToString().ToLowerInvariant());
        AddRootAttributes(b, 4, "b-tooltip");
        b.AddContent(7, ChildContent);
        b.CloseElement();
    }
}
