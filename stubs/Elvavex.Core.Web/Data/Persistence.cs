// Stand-in for the framework: persistables stored as JSON files in the data folder (content types in their repository database).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;

namespace Elvavex.Persistency
{
    /// <summary>An object kept by the persistence layer, known by its UUID.</summary>
    public interface IPersistable
    {
        string UUID { get; set; }

        /// <summary>True for an object not (yet) read from or written to the storage.</summary>
        bool IsDummy { get; }
    }

    /// <summary>A persistable that belongs to one site.</summary>
    public interface ISitePersistable : IPersistable
    {
        string SiteName { get; set; }
    }

    /// <summary>A site persistable placed in a tree under a parent of its own kind.</summary>
    public interface ISitePersistableWithParent : ISitePersistable
    {
        ISitePersistableWithParent Parent { get; }
    }

    /// <summary>
    /// Storage of one persistable type. A query dummy whose UUID is "*" asks for every item (of its
    /// site when it names one, under its parent when it has one); any other UUID asks for that item.
    /// </summary>
    public interface IPersistableService<T> where T : IPersistable
    {
        IEnumerable<T> All(T query);
        T Get(T key);
        void Add(T item);
        void Save(T item);
        void Remove(T item, bool recursive = false);
    }

    /// <summary>The one implementation of <see cref="IPersistableService{T}"/>, registered as open generic.</summary>
    public class PersistableService<T> : IPersistableService<T> where T : IPersistable
    {
        public IEnumerable<T> All(T query) => PersistableHelper.All(query);
        public T Get(T key) => PersistableHelper.Load(key, false);
        public void Add(T item) => PersistableHelper.Add(item);
        public void Save(T item) => PersistableHelper.Save(item);
        public void Remove(T item, bool recursive = false) => PersistableHelper.Remove(item, recursive);
    }

    /// <summary>Base of the JSON-stored persistables: keeps the dummy flag out of the file.</summary>
    public abstract class PersistableBase : IPersistable
    {
        public abstract string UUID { get; set; }

        [JsonIgnore]
        public bool IsDummy { get; internal set; } = true;

        internal void MarkStored() => IsDummy = false;
    }
}

namespace Elvavex.Helpers
{
    /// <summary>Reads and writes persistables: JSON files under <c>{data}/persist/{type}</c>, content in its repository.</summary>
    public static class PersistableHelper
    {
        public static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            IgnoreReadOnlyProperties = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private static readonly ConcurrentDictionary<string, (DateTime stamp, string json)> cache = new();
        private static readonly object writeLock = new();

        /// <summary>The stored version of the item, or null when it is not stored.</summary>
        public static T AsActual<T>(this T item, bool cached = true) where T : IPersistable
        {
            if (item == null) return default;
            // A module's settings keep their defaults (the given item) until they are stored.
            if (item is Elvavex.WebModules.Configs.ModuleConfigBase) return string.IsNullOrEmpty(item.UUID) ? item : Load(item, cached) ?? item;
            return Load(item, cached);
        }

        /// <summary>Stores the item, adding it when it is new.</summary>
        public static T Save<T>(this T item) where T : IPersistable
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (item is ContentBase content) { RepositoryService.SaveContent(content); return item; }
            write(item);
            return item;
        }

        /// <summary>Adds a new item; an item already stored under the same key is refused.</summary>
        public static T Add<T>(this T item) where T : IPersistable
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (item is ContentBase content) { RepositoryService.AddContent(content); return item; }
            if (string.IsNullOrEmpty(item.UUID)) item.UUID = Guid.NewGuid().ToString("N");
            if (File.Exists(FilePath(item))) throw new InvalidOperationException($"{typeof(T).Name} '{item.UUID}' already exists.");
            write(item);
            return item;
        }

        /// <summary>Removes the item; with <paramref name="recursive"/> its descendants (same type, same site) too.</summary>
        public static void Remove<T>(this T item, bool recursive = false) where T : IPersistable
        {
            if (item == null) return;
            if (item is ContentBase content) { RepositoryService.RemoveContent(content); return; }
            if (recursive && item is ISitePersistableWithParent)
            {
                foreach (var child in childrenOf(item)) Remove(child, true);
            }
            var path = FilePath(item);
            lock (writeLock)
            {
                if (File.Exists(path)) File.Delete(path);
                cache.TryRemove(path, out _);
            }
        }

        /// <summary>Every stored item matching the query dummy (see <see cref="IPersistableService{T}"/>).</summary>
        public static IEnumerable<T> All<T>(T query) where T : IPersistable
        {
            if (query is ContentBase) return RepositoryService.AllContent(query);
            if (query != null && query.UUID != "*" && !string.IsNullOrEmpty(query.UUID))
            {
                var one = Load(query, false);
                return one == null ? Array.Empty<T>() : new[] { one };
            }
            var type = query?.GetType() ?? typeof(T);
            var folder = TypeFolder(type);
            if (!Directory.Exists(folder)) return Array.Empty<T>();
            string site = (query as ISitePersistable)?.SiteName;
            bool bySite = usesSiteFolder(type) && !string.IsNullOrEmpty(site) && site != "*";
            var root = bySite ? Path.Combine(folder, SafeName(site)) : folder;
            if (!Directory.Exists(root)) return Array.Empty<T>();
            var items = Directory.EnumerateFiles(root, "*.json", SearchOption.AllDirectories)
                .OrderBy(it => it, StringComparer.OrdinalIgnoreCase)
                .Select(it => read(type, it, true))
                .Where(it => it != null)
                .Cast<T>();
            if (query is ISitePersistableWithParent withParent && withParent.Parent != null)
            {
                var parentKey = withParent.Parent.UUID;
                items = items.Where(it => ((ISitePersistableWithParent)it).Parent?.UUID == parentKey);
            }
            return items.ToList();
        }

        /// <summary>Reads the stored item with the key of the given one.</summary>
        public static T Load<T>(T key, bool cached = true) where T : IPersistable
        {
            if (key is ContentBase) return RepositoryService.AllContent(key).FirstOrDefault();
            return (T)read(key.GetType(), FilePath(key), cached);
        }

        /// <summary>Folder of one persistable type.</summary>
        public static string TypeFolder(Type type)
            => Path.Combine(Environment.Current.CmsDataPhysicalPath, "persist", type.Name);

        /// <summary>File of one item: <c>{type}/{site}/{uuid}.json</c> for site persistables, else <c>{type}/{uuid}.json</c>.</summary>
        public static string FilePath(IPersistable item)
        {
            if (string.IsNullOrEmpty(item.UUID) || item.UUID == "*") throw new InvalidOperationException($"{item.GetType().Name} has no UUID.");
            var folder = TypeFolder(item.GetType());
            if (usesSiteFolder(item.GetType()))
                folder = Path.Combine(folder, SafeName(((ISitePersistable)item).SiteName ?? "_"));
            return Path.Combine(folder, SafeName(item.UUID) + ".json");
        }

        /// <summary>A name usable as a file name (invalid characters become '_').</summary>
        public static string SafeName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var chars = name.Select(c => invalid.Contains(c) || c == '/' || c == '\\' ? '_' : c).ToArray();
            var s = new string(chars);
            return s == "." || s == ".." ? "_" + s : s;
        }

        // Sites are the roots themselves: they are kept by their name only.
        private static bool usesSiteFolder(Type type)
            => typeof(ISitePersistable).IsAssignableFrom(type) && type != typeof(Sites.Site);

        private static IEnumerable<IPersistable> childrenOf(IPersistable item)
        {
            var type = item.GetType();
            var folder = TypeFolder(type);
            if (!Directory.Exists(folder)) return Array.Empty<IPersistable>();
            var site = (item as ISitePersistable)?.SiteName;
            var root = usesSiteFolder(type) && !string.IsNullOrEmpty(site) ? Path.Combine(folder, SafeName(site)) : folder;
            if (!Directory.Exists(root)) return Array.Empty<IPersistable>();
            return Directory.EnumerateFiles(root, "*.json", SearchOption.AllDirectories)
                .Select(it => read(type, it, false) as ISitePersistableWithParent)
                .Where(it => it?.Parent != null && it.Parent.UUID == item.UUID)
                .Cast<IPersistable>().ToList();
        }

        private static void write(IPersistable item)
        {
            var path = FilePath(item);
            var json = JsonSerializer.Serialize(item, item.GetType(), JsonOptions);
            lock (writeLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, json);
                cache.TryRemove(path, out _);
            }
            (item as PersistableBase)?.MarkStored();
        }

        private static object read(Type type, string path, bool cached)
        {
            if (!File.Exists(path)) return null;
            var stamp = File.GetLastWriteTimeUtc(path);
            string json;
            if (cached && cache.TryGetValue(path, out var entry) && entry.stamp == stamp) json = entry.json;
            else
            {
                lock (writeLock) json = File.ReadAllText(path);
                cache[path] = (stamp, json);
            }
            var item = JsonSerializer.Deserialize(json, type, JsonOptions);
            (item as PersistableBase)?.MarkStored();
            return item;
        }
    }
}
