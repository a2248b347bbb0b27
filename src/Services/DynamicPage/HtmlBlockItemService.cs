/*
 * Provides two page-item services for HTML blocks in dynamic pages. The general one takes an
 * editable key. The page-level one hides that key, allows one block per page, and derives its key
 * from the page name. Register adds both to DI as themselves and as IPageItemKeyService. It also
 * lists their type keys with display titles in DynamicPageItemEditable's page types, where the
 * third argument is true for the general block and false for the page-level one.
 */
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.Web.Services.Editable;
using Microsoft.Extensions.DependencyInjection;
using Elvavex.BlazorAdmin.Components.Front;
using Elvavex.Helpers;
using System.Linq;

namespace Elvavex.BlazorAdmin.Services.DynamicPage
{
    public class HtmlBlockItemService : PageItemServiceBase<DevHtmlBlock>
    {
        public const string ServiceKey = "HtmlBlock";

        public static void Register(IServiceCollection services)
        {
            services.AddTransient<HtmlBlockItemService>();
            services.AddTransient<PageHtmlBlockItemService>();
            services.AddTransient<IPageItemKeyService, HtmlBlockItemService>();
            services.AddTransient<IPageItemKeyService, PageHtmlBlockItemService>();
            DynamicPageItemEditable.AddPageType(ServiceKey, "Další text stránky", true);
            DynamicPageItemEditable.AddPageType("PageHtmlBlock", "Hlavní text stránky", false);
        }

        public HtmlBlockItemService()
        {
            this.AddDefaultParameter("Name", "Html block key", EditFieldType.String);
        }

        public override void Init(Page page, DynamicPageItem item)
        {
            base.Init(page, item);
            // A block with no key gets the item's UUID, so each new block has a distinct key by
            // default.
            if (string.IsNullOrEmpty(item.Parameters.GetValue<string>("Name"))) item.Parameters.SetValue("Name",item.UUID);
        }

        public override string _DependencyKey => ServiceKey;
    }


    public class PageHtmlBlockItemService : HtmlBlockItemService
    {
        /// <summary>
        /// Here new hides the base constant, so each class reports its own key through
        /// _DependencyKey.
        /// </summary>
        public new const string ServiceKey = "PageHtmlBlock";

        public PageHtmlBlockItemService()
        {
            this.AllowMultiple = false;
            // The base constructor has already added Name, so First finds it, and this class hides
            // it and blanks its default.
            var p = this.DefaultParameters.First(it => it.Name == "Name");
            p.Type = EditFieldType.Hide;
            p.DefaultValue = "";
            this.AddDefaultParameter("IsPageHtmlBlock", "", EditFieldType.Hide, true);
        }

        public override void Init(Page page, DynamicPageItem item)
        {
            base.Init(page, item);
            item.Parameters.SetValue("IsPageHtmlBlock", true);
            // The key is overwritten after the base call. A page named X gets "pageText-" plus X
            // formatted as a class name, which replaces any UUID the base assigned.
            item.Parameters.SetValue("Name", "pageText-" + StringHelper.FormatAsClassname(page.FullName));
        }

        public override string _DependencyKey => ServiceKey;
    }



}
