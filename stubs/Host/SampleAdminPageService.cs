// Stand-in for a module's custom admin page: the one IAdminPageService the host registers (/admin/page/sample).
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;

/// <summary>A custom admin page: its title, a head button and a body listing the address parts it was given.</summary>
public class SampleAdminPageService : IAdminPageService
{
    public AdminPageContext PageContext { get; } = new() { PageTitle = "Ukázková stránka" };

    public string[] RequestParameters { get; set; } = [];

    public RenderFragment Head => b =>
    {
        b.OpenElement(0, "a");
        b.AddAttribute(1, "class", "btn btn-primary sample-page-button");
        b.AddAttribute(2, "href", "/admin/page/sample/a/b");
        b.AddContent(3, "Parametry a/b");
        b.CloseElement();
    };

    public RenderFragment Body => b =>
    {
        b.OpenElement(0, "p");
        b.AddAttribute(1, "class", "sample-page-body");
        b.AddContent(2, $"Parametry adresy ({RequestParameters.Length}): {string.Join(", ", RequestParameters)}");
        b.CloseElement();
    };
}
