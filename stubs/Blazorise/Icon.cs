// Stand-in for Blazorise: IconName and the Icon component, rendered as Font Awesome 5 classes.
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

/// <summary>
/// Icons src names. The numbered members keep the numbers src casts from:
/// (IconName)81 removes an image, 106 downloads it, 108 uploads one (Image editor),
/// 171 removes a list row and 197 adds one (ListItemsEditorBase).
/// </summary>
public enum IconName
{
    ArrowRight = 1,
    Beer = 2,
    Code = 3,
    Edit = 4,
    Eye = 5,
    FilePdf = 6,
    Folder = 7,
    FolderPlus = 8,
    Home = 9,
    InfoCircle = 10,
    Plus = 11,
    Search = 12,
    SignOutAlt = 13,
    User = 14,
    Delete = 81,
    Download = 106,
    FileUpload = 108,
    Remove = 171,
    Add = 197,
}

public class Icon : BaseComponent
{
    /// <summary>An <see cref="IconName"/> (or its number), or a Font Awesome class string such as "fa-sitemap" or "fas fa-stream".</summary>
    [Parameter] public object Name { get; set; }

    public static string GetClasses(object name) => name switch
    {
        null => null,
        IconName n => "fas fa-" + FaName(n),
        int i => "fas fa-" + FaName((IconName)i),
        string s when s.Contains(' ') => s,
        string s when s.StartsWith("fa-") => "fas " + s,
        string s => "fas fa-" + s,
        _ => name.ToString()
    };

    private static string FaName(IconName n) => n switch
    {
        IconName.Add or IconName.Plus => "plus",
        IconName.Delete => "trash",
        IconName.Remove => "minus",
        _ => Regex.Replace(n.ToString(), "(?<=[a-z0-9])([A-Z])", "-$1").ToLowerInvariant()
    };

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "i");
        AddRootAttributes(b, 1, GetClasses(Name));
        b.CloseElement();
    }
}
