// Stand-in for the framework: pages of a site (with their dynamic items), the page manager and the menu manager.
using System.Text.Json.Serialization;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Elvavex.WebModules.Models;

namespace Elvavex.Web.Models
{
    public enum PageType
    {
        Web,
        Node,
        Link
    }

    /// <summary>A page of a site; its name is unique within the site and is its key.</summary>
    public class Page : PersistableBase, ISitePersistableWithParent, IJsonOnDeserialized
    {
        private Page parent;
        private string parentName;

        public Page() { }

        public Page(Site site, string name)
        {
            SiteName = site?.FullName;
            Name = name;
        }

        public Page(Site site, string name, Page parent) : this(site, name)
        {
            Parent = parent;
        }

        public string Name { get; set; }
        public string SiteName { get; set; }
        public string PageTitle { get; set; }
        public string Layout { get; set; }
        public PageType PageType { get; set; } = PageType.Web;
        public bool IsPublished { get; set; }
        public int Order { get; set; }
        public List<DynamicPageItem> DynamicItems { get; set; } = new();

        public string ParentName
        {
            get => parent?.FullName ?? parentName;
            set { parentName = value; parent = null; }
        }

        [JsonIgnore]
        public Page Parent
        {
            get => parent ??= string.IsNullOrEmpty(parentName) ? null : new Page { SiteName = SiteName, Name = parentName };
            set { parent = value; parentName = value?.FullName; }
        }

        [JsonIgnore]
        public string FullName => Name;

        [JsonIgnore]
        public override string UUID { get => Name; set => Name = value; }

        ISitePersistableWithParent ISitePersistableWithParent.Parent => Parent;

        /// <summary>The public address of the page ("/name").</summary>
        public string GetPageUrl(Site site = null) => "/" + Uri.EscapeDataString(FullName ?? "");

        void IJsonOnDeserialized.OnDeserialized()
        {
            DynamicItems ??= new();
            foreach (var item in DynamicItems) item.Page = this;
        }

        public override string ToString() => FullName;
    }

    /// <summary>One item placed on a page, rendered by the page item service named by <see cref="TypeName"/>.</summary>
    public class DynamicPageItem
    {
        public string UUID { get; set; } = Guid.NewGuid().ToString("N");
        public string TypeName { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
        public ValueDictionary<string, object> Parameters { get; set; } = new();

        [JsonIgnore]
        public Page Page { get; set; }
    }
}

namespace Elvavex.Web
{
    /// <summary>Pages of the sites: tree queries, publishing and creation.</summary>
    public interface IPageManager
    {
        /// <summary>Pages matching the query page (UUID "*": all pages of its site, under its parent when it has one).</summary>
        IEnumerable<Page> All(Page query);
        Page Get(Site site, string name);
        void Add(Page page);
        void Save(Page page);
        void Remove(Page page, bool recursive = false);
        void Publish(Page page);
        void Unpublish(Page page);

        /// <summary>Stores a new page, naming it from its title when it has no name; returns the stored page.</summary>
        Page CreateNewPage(Page page);

        /// <summary>Stores a new node page whose subpages make its menu; returns the stored page.</summary>
        Page CreateSubPages(Page page);
    }

    public class PageManager : IPageManager
    {
        public IEnumerable<Page> All(Page query) => PersistableHelper.All(query).OrderBy(it => it.Order).ThenBy(it => it.Name, StringComparer.OrdinalIgnoreCase);

        public Page Get(Site site, string name) => string.IsNullOrEmpty(name) ? null : new Page(site, name).AsActual(false);

        public void Add(Page page)
        {
            if (string.IsNullOrWhiteSpace(page?.Name)) throw new ArgumentException("The page needs a name.");
            if (string.IsNullOrEmpty(page.SiteName)) throw new ArgumentException("The page needs a site.");
            page.Add();
        }

        public void Save(Page page)
        {
            if (string.IsNullOrWhiteSpace(page?.Name)) throw new ArgumentException("The page needs a name.");
            page.Save();
        }

        public void Remove(Page page, bool recursive = false)
        {
            if (page == null) return;
            var children = All(new Page { SiteName = page.SiteName, Name = "*", Parent = page }).ToList();
            if (children.Count > 0 && !recursive) throw new InvalidOperationException($"Page '{page.FullName}' has subpages.");
            page.Remove(true);
        }

        public void Publish(Page page) => setPublished(page, true);

        public void Unpublish(Page page) => setPublished(page, false);

        public Page CreateNewPage(Page page)
        {
            if (string.IsNullOrEmpty(page.SiteName)) throw new ArgumentException("The page needs a site.");
            if (string.IsNullOrWhiteSpace(page.Name))
            {
                var baseName = StringHelper.ToUrlName(page.PageTitle);
                if (string.IsNullOrEmpty(baseName)) throw new ArgumentException("The page needs a title or a name.");
                var name = baseName;
                for (int i = 2; new Page { SiteName = page.SiteName, Name = name }.AsActual(false) != null; i++) name = $"{baseName}-{i}";
                page.Name = name;
            }
            if (string.IsNullOrEmpty(page.PageTitle)) page.PageTitle = page.Name;
            page.Add();
            return page.AsActual(false);
        }

        public Page CreateSubPages(Page page)
        {
            page.PageType = PageType.Node;
            return CreateNewPage(page);
        }

        private void setPublished(Page page, bool published)
        {
            var actual = page.AsActual(false) ?? throw new InvalidOperationException($"Page '{page.FullName}' does not exist.");
            actual.IsPublished = published;
            actual.Save();
            page.IsPublished = published;
        }
    }

    /// <summary>Menus of a site: the menu items are content of the site's repository.</summary>
    public class MenuManager
    {
        private readonly IPageManager pageManager;

        public MenuManager(IPageManager pageManager) => this.pageManager = pageManager;

        /// <summary>The menu items of the site (all modules, or one).</summary>
        public IEnumerable<Menu> GetMenuItems(Site site, string moduleKey = null)
        {
            var items = PersistableHelper.All(new Menu { UUID = "*", Repository = site?.Repository ?? "base" });
            return items.Where(it => (moduleKey == null || it.ModuleKey == moduleKey)
                                     && (string.IsNullOrEmpty(it.SiteName) || it.SiteName == site?.FullName))
                        .OrderBy(it => it.Order).ToList();
        }

        /// <summary>Web pages of the site that no menu item links to (only published ones when asked).</summary>
        public IEnumerable<Page> GetPagesWithoutMenu(Site site, bool onlyPublished)
        {
            if (site == null) return Array.Empty<Page>();
            var linked = new HashSet<string>(GetMenuItems(site).Where(it => !string.IsNullOrEmpty(it.Page)).Select(it => it.Page), StringComparer.OrdinalIgnoreCase);
            return pageManager.All(new Page(site, "*"))
                .Where(it => it.PageType == PageType.Web && !linked.Contains(it.FullName) && (!onlyPublished || it.IsPublished))
                .ToList();
        }
    }
}
