// Stand-in for Blazorise: the fluent sizes src uses (Margin.Is4.OnY, Margin.Is3.FromRight, ColumnSize.Is3/Is9), rendered as Bootstrap classes.
namespace Blazorise;

public interface IFluentSpacing { string Class { get; } }
public interface IFluentColumn { string Class { get; } }

/// <summary>A spacing size such as "m-4"; the On/From members pick the sides.</summary>
public sealed class FluentSpacing : IFluentSpacing
{
    private readonly string prefix, side;
    private readonly int size;
    internal FluentSpacing(string prefix, int size, string side = "") { this.prefix = prefix; this.size = size; this.side = side; }

    public IFluentSpacing OnY => new FluentSpacing(prefix, size, "y");
    public IFluentSpacing FromRight => new FluentSpacing(prefix, size, "r");
    public string Class => $"{prefix}{side}-{size}";
    public override string ToString() => Class;
}

public static class Margin
{
    public static FluentSpacing Is3 => new("m", 3);
    public static FluentSpacing Is4 => new("m", 4);
}

public sealed class FluentColumn : IFluentColumn
{
    internal FluentColumn(int size) => Class = "col-" + size;
    public string Class { get; }
    public override string ToString() => Class;
}

public static class ColumnSize
{
    public static IFluentColumn Is3 => new FluentColumn(3);
    public static IFluentColumn Is9 => new FluentColumn(9);
}
