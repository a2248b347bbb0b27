// Stand-in for Blazorise: the enums src passes to components, each mapped to Bootstrap 4 classes where it has one.
namespace Blazorise;

/// <summary>
/// Blazorise's Color also has Success, Info, Warning and Light, and its Size has Large; this stub
/// does not define those members.
/// </summary>
public enum Color { None, Primary, Secondary, Danger, Dark }
public enum Background { None, Secondary }
public enum ThemeContrast { None, Dark }
public enum Breakpoint { None, Desktop }
public enum Size { None, Small }
public enum ButtonType { Button, Submit }
public enum TextRole { Text, Password, Email, Url }
public enum ValidationStatus { None, Success, Error }
public enum Direction { Down, Up }
public enum Placement { Top, Right }
public enum AddonType { Body, Start, End }
public enum ModalSize { Default, ExtraLarge }
public enum DateInputMode { Date, DateTime }

internal static class EnumClasses
{
    public static string Name(this Color c) => c switch
    {
        Color.Primary => "primary",
        Color.Secondary => "secondary",
        Color.Danger => "danger",
        Color.Dark => "dark",
        _ => null
    };

    public static string Class(this Background b) => b == Background.Secondary ? "bg-secondary" : null;
    public static string Class(this ThemeContrast t) => t == ThemeContrast.Dark ? "navbar-dark" : null;
    public static string Class(this Breakpoint b) => b == Breakpoint.Desktop ? "navbar-expand-lg" : null;
}
