// Stand-in for the framework: sites (a tree of named sites, each with its repository) and their manager.
using System.Text.Json.Serialization;
using Elvavex.Helpers;
using Elvavex.Persistency;

namespace Elvavex.Sites
{
    /// <summary>A site; its name is its key (<see cref="FullName"/>, <see cref="IPersistable.UUID"/> and <see cref="SiteName"/> are the name).</summary>
    public class Site : PersistableBase, ISitePersistableWithParent
    {
        private Site parent;
        private string parentName;

        public Site() { }

        public Site(string fullName)
        {
            Name = fullName;
            Repository = fullName;
        }

        public Site(Site parent, string name) : this(name)
        {
            Parent = parent;
            if (parent != null && !string.IsNullOrEmpty(parent.Repository)) Repository = parent.Repository;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }

        /// <summary>Name of the repository holding the site's content.</summary>
        public string Repository { get; set; }

        public bool IsOnline { get; set; } = true;

        public string ParentName
        {
            get => parent?.FullName ?? parentName;
            set { parentName = value; parent = null; }
        }

        [JsonIgnore]
        public Site Parent
        {
            get => parent ??= string.IsNullOrEmpty(parentName) ? null : new Site(parentName);
            set { parent = value; parentName = value?.FullName; }
        }

        [JsonIgnore]
        public string FullName => Name;

        [JsonIgnore]
        public override string UUID { get => Name; set => Name = value; }

        [JsonIgnore]
        public string SiteName { get => Name; set => Name = value; }

        ISitePersistableWithParent ISitePersistableWithParent.Parent => Parent;

        public override string ToString() => FullName;
    }

    /// <summary>Adds, changes and removes sites, and takes them on- and offline.</summary>
    public class SiteManager
    {
        public IEnumerable<Site> All() => PersistableHelper.All(new Site("*"));

        public Site Get(string name) => string.IsNullOrEmpty(name) ? null : new Site(name).AsActual(false);

        /// <summary>The sites directly under <paramref name="parent"/> (the top sites for null).</summary>
        public IEnumerable<Site> ChildSites(Site parent)
            => All().Where(it => string.Equals(it.ParentName, parent?.FullName, StringComparison.Ordinal)
                                 || (parent == null && string.IsNullOrEmpty(it.ParentName)));

        public bool IsOnline(Site site) => Get(site?.FullName)?.IsOnline ?? false;

        public void Online(Site site) => setOnline(site, true);

        public void Offline(Site site) => setOnline(site, false);

        public void Add(Site site)
        {
            if (string.IsNullOrWhiteSpace(site?.Name)) throw new ArgumentException("The site needs a name.");
            if (string.IsNullOrEmpty(site.Repository)) site.Repository = site.Parent?.Repository ?? site.Name;
            site.Add();
        }

        public void Save(Site site)
        {
            if (string.IsNullOrWhiteSpace(site?.Name)) throw new ArgumentException("The site needs a name.");
            site.Save();
        }

        /// <summary>Removes the site with its pages and other site data; with <paramref name="recursive"/> its subsites too.</summary>
        public void Remove(Site site, bool recursive = false)
        {
            if (site == null) return;
            var children = ChildSites(site).ToList();
            if (children.Count > 0 && !recursive) throw new InvalidOperationException($"Site '{site.FullName}' has subsites.");
            foreach (var child in children) Remove(child, true);
            var persist = Path.Combine(Environment.Current.CmsDataPhysicalPath, "persist");
            if (Directory.Exists(persist))
                foreach (var typeFolder in Directory.GetDirectories(persist))
                {
                    var siteFolder = Path.Combine(typeFolder, PersistableHelper.SafeName(site.FullName));
                    if (Directory.Exists(siteFolder)) Directory.Delete(siteFolder, true);
                }
            site.Remove();
        }

        private void setOnline(Site site, bool online)
        {
            var actual = Get(site?.FullName) ?? throw new InvalidOperationException($"Site '{site?.FullName}' does not exist.");
            actual.IsOnline = online;
            actual.Save();
            site.IsOnline = online;
        }
    }
}
