// Stand-in for the framework: the framework's own field editor components (choosing a page of a site).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.Sites;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services;

namespace Elvavex.WebModules.Editables.Editors
{
    /// <summary>Chooses a page of a site; the value is the page's full name.</summary>
    [EditableControl(ControlType = "PageSelect")]
    public class PageSelect : EditableComponentBase
    {
        /// <summary>The site whose pages are offered.</summary>
        [Parameter] public string SiteName { get; set; }

        [Inject] protected Elvavex.Web.IPageManager pageManager { get; set; }

        protected List<Page> pages = new();

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            pages = string.IsNullOrEmpty(SiteName) ? new List<Page>()
                : pageManager.All(new Page(new Site(SiteName), "*")).ToList();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var value = getValue<string>();
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", "form-control custom-edit-page-select");
            builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => setValue(string.IsNullOrEmpty(e.Value as string) ? null : e.Value)));
            builder.OpenElement(3, "option");
            builder.AddAttribute(4, "value", "");
            builder.CloseElement();
            foreach (var page in pages)
            {
                builder.OpenElement(5, "option");
                builder.AddAttribute(6, "value", page.FullName);
                builder.AddAttribute(7, "selected", page.FullName == value);
                builder.AddContent(8, string.IsNullOrEmpty(page.PageTitle) ? page.FullName : $"{page.PageTitle} ({page.FullName})");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        protected override T getNonFieldValue<T>() => default;

        protected override void setNonFieldValue(object value) { }
    }
}
