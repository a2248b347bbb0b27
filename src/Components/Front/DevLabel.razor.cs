/*
 * Provides an editable label bound to a Label record by site, category and name, edited as plain
 * text. The stored Value is shown, passed through FormatWith first when FormatingParameters is
 * set, and each edit writes Value back and saves it.
 */
using Microsoft.AspNetCore.Components;
using Elvavex.Sites;
using Elvavex.Helpers;
using Elvavex.Web.Config;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using System.Threading.Tasks;
using Elvavex.Web.Components.Front;

namespace Elvavex.BlazorAdmin.Components.Front;

[Web.Services.EditableControl(ControlType = "Label")]
public partial class DevLabel : FrontHtmlEditorSitePersistable<Label>, Web.Models.Editable.ILabelEditor
{
    [Parameter]
    public string Category { get; set; }

    [Parameter]
    public object? FormatingParameters { get; set; }

    protected override string getText(Label item)
        => (FormatingParameters != null) ? (item?.Value ?? "").FormatWith(FormatingParameters) : item?.Value;

    protected override Task setText(Label item, string text)
    {
        item.Value = text;
        persistableService.Save(item);
        return Task.CompletedTask;
    }

    protected override Label createDummy()
    {
        return new Label(site, Category, Name, Value);
    }

    protected override void OnInitialized()
    {
        EditorType = Web.Config.HtmlEditorType.TextOnly;
        base.OnInitialized();
    }

    protected override bool isEmpty()
    {
        // When the Value parameter is empty, it is filled from the stored label text, so
        // base.isEmpty checks that text rather than the blank parameter.
        if (string.IsNullOrEmpty(Value) && Current != null) Value = getText(Current);
        return base.isEmpty();
    }

    /// <summary>
    /// With no loaded label, the Value parameter is rendered as markup; otherwise the stored,
    /// possibly formatted, text is rendered.
    /// </summary>
    protected override MarkupString getContent()
        => (Current == null) ? (MarkupString)Value : (MarkupString)getText(Current);

}
