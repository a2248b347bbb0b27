/*
 * Changes the dynamic-page item factory only in the component types it gives for the page head and
 * for the item editor, and leaves the rest to the base.
 */
using System;
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.BlazorAdmin.Components.Front;

namespace Elvavex.BlazorAdmin.Services.DynamicPage
{
    public class PageItemFactory : Web.Services.DynamicPage.PageItemFactory
    {
        public PageItemFactory(IServiceProvider provider) : base(provider)
        {
        }

        public override Type DynamicPageHeadComponentType => typeof(DevPageHead);
        public override Type DynamicPageEditorComponentType => typeof(DevPageItemEditor);
    }
}
