// Stand-in for the framework: the dynamic items of a page (a service per item type that renders its component) and the factory that renders them.
using System.Reflection;
using System.Text.Json;
using Elvavex.Common;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Web.Services.DynamicPage
{
    /// <summary>A parameter of a page item type, with its editor and default value.</summary>
    public class PageItemParameter
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public EditFieldType Type { get; set; }
        public object DefaultValue { get; set; }
    }

    /// <summary>Renders one dynamic page item.</summary>
    public interface IPageItemService
    {
        Page Page { get; set; }
        DynamicPageItem Item { get; set; }
        /// <summary>True when the item has parameters to edit.</summary>
        bool IsEditable(DynamicPageItem item);
        /// <summary>The item's content.</summary>
        Func<RenderFragment> RenderComponent();
    }

    /// <summary>A page item service registered for the item type it names (its key).</summary>
    public interface IPageItemKeyService : IPageItemService, IKeyService<string>
    {
        string _DependencyKey { get; }
        bool AllowMultiple { get; }
        List<PageItemParameter> DefaultParameters { get; }
        void Init(Page page, DynamicPageItem item);
    }

    /// <summary>
    /// A page item type shown by the component TComponent; the item's parameters are passed to the
    /// component's parameters of the same name.
    /// </summary>
    public abstract class PageItemServiceBase<TComponent> : IPageItemKeyService where TComponent : IComponent
    {
        public abstract string _DependencyKey { get; }
        public bool AllowMultiple { get; protected set; } = true;
        public List<PageItemParameter> DefaultParameters { get; } = new();
        public Page Page { get; set; }
        public DynamicPageItem Item { get; set; }

        protected void AddDefaultParameter(string name, string title, EditFieldType type, object defaultValue = null)
        {
            DefaultParameters.Add(new PageItemParameter { Name = name, Title = title, Type = type, DefaultValue = defaultValue });
        }

        public int CompareKey(string compareTo) => string.Compare(_DependencyKey, compareTo, StringComparison.OrdinalIgnoreCase);

        /// <summary>Gives a new item the default values of its parameters.</summary>
        public virtual void Init(Page page, DynamicPageItem item)
        {
            item.TypeName ??= _DependencyKey;
            foreach (var p in DefaultParameters)
                if (item.Parameters.GetValue<object>(p.Name) == null) item.Parameters.SetValue(p.Name, p.DefaultValue);
        }

        public virtual bool IsEditable(DynamicPageItem item) => DefaultParameters.Any(it => it.Type != EditFieldType.Hide && it.Type != EditFieldType.Hidden);

        public virtual Func<RenderFragment> RenderComponent() => () => builder =>
        {
            builder.OpenComponent<TComponent>(0);
            if (Item != null)
            {
                foreach (var pi in typeof(TComponent).GetProperties().Where(it => it.GetCustomAttribute<ParameterAttribute>() != null))
                {
                    var value = Item.Parameters.GetValue<object>(pi.Name);
                    if (value != null) builder.AddAttribute(1, pi.Name, convert(value, pi.PropertyType));
                }
            }
            builder.CloseComponent();
        };

        private static object convert(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            if (value is JsonElement json) return json.Deserialize(type);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target)) return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }
    }

    /// <summary>Stands for "no item yet" so that the page's editor still offers to add one.</summary>
    internal class EmptyPageItemService : IPageItemService
    {
        public Page Page { get; set; }
        public DynamicPageItem Item { get; set; }
        public bool IsEditable(DynamicPageItem item) => false;
        public Func<RenderFragment> RenderComponent() => () => builder => { };
    }

    /// <summary>
    /// Renders a page's dynamic items in their order: with the head component first, and for an
    /// admin each item inside the editor component (add, edit, remove).
    /// </summary>
    public class PageItemFactory
    {
        protected readonly IServiceProvider provider;

        public PageItemFactory(IServiceProvider provider)
        {
            this.provider = provider;
        }

        public virtual Type DynamicPageHeadComponentType => null;
        public virtual Type DynamicPageEditorComponentType => null;

        public IPageItemKeyService GetItemService(string typeName) => provider.GetRequiredService<KeyDependencyFactory<IPageItemKeyService, string>>().Get(typeName);

        public RenderFragment RenderItems(Page page, bool allowEdit) => builder =>
        {
            if (page == null) return;
            if (DynamicPageHeadComponentType != null)
            {
                builder.OpenComponent(0, DynamicPageHeadComponentType);
                builder.AddAttribute(1, "Page", page);
                builder.CloseComponent();
            }
            bool edit = allowEdit && DynamicPageEditorComponentType != null;
            var items = (page.DynamicItems ?? new List<DynamicPageItem>()).OrderBy(it => it.Order).ToList();
            foreach (var item in items)
            {
                var service = GetItemService(item.TypeName);
                if (service == null)
                {
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", "text-danger");
                    builder.AddContent(4, $"Unknown page item type '{item.TypeName}'");
                    builder.CloseElement();
                    continue;
                }
                service.Page = page;
                service.Item = item;
                if (edit) renderEditor(builder, page, item, service);
                else builder.AddContent(5, service.RenderComponent()());
            }
            if (edit) renderEditor(builder, page, new DynamicPageItem { UUID = "Empty", Page = page }, new EmptyPageItemService { Page = page });
        };

        private void renderEditor(RenderTreeBuilder builder, Page page, DynamicPageItem item, IPageItemService service)
        {
            builder.OpenComponent(6, DynamicPageEditorComponentType);
            builder.SetKey(item.UUID);
            builder.AddAttribute(7, "Page", page);
            builder.AddAttribute(8, "PageItem", item);
            builder.AddAttribute(9, "ItemService", service);
            builder.CloseComponent();
        }
    }
}
