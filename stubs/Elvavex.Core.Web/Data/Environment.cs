// Stand-in for the framework: the running environment (data folder from settings, the root service provider).
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex
{
    /// <summary>The environment of the running system: its folders and its root services.</summary>
    public class Environment
    {
        /// <summary>Configuration key of the data folder (relative paths are taken from the current directory).</summary>
        public const string DataPathKey = "Elvavex:DataPath";

        private static Environment current;

        /// <summary>The current environment; built from defaults until the configuration is given.</summary>
        public static Environment Current
        {
            get => current ??= new Environment(null);
            set => current = value;
        }

        /// <summary>The root service provider, set once at start by <see cref="Init"/>.</summary>
        public static IServiceProvider ServiceProvider { get; private set; }

        public Environment(IConfiguration configuration)
        {
            var path = configuration?[DataPathKey];
            if (string.IsNullOrWhiteSpace(path)) path = "Cms_Data";
            CmsDataPhysicalPath = Path.GetFullPath(path);
        }

        /// <summary>Folder of the running binaries.</summary>
        public string BinDirectory => AppContext.BaseDirectory;

        /// <summary>The data folder: persistables, repositories, users, media and temporary files.</summary>
        public string CmsDataPhysicalPath { get; }

        /// <summary>Takes the settings from the configuration (called by the registration).</summary>
        public static void Configure(IConfiguration configuration) => Current = new Environment(configuration);

        /// <summary>Sets the root service provider and prepares the data folder; later calls change nothing.</summary>
        public static void Init(IServiceProvider serviceProvider, IConfiguration configuration = null)
        {
            if (configuration != null) Configure(configuration);
            if (ServiceProvider == serviceProvider) return;
            ServiceProvider = serviceProvider;
            Directory.CreateDirectory(Path.Combine(Current.CmsDataPhysicalPath, "tmp"));
            foreach (var init in serviceProvider.GetServices<IDataInitializer>()) init.Initialize(serviceProvider);
        }

        /// <summary>
        /// Maps a virtual path ("/media/a.png", "~/tmp/x", "Media") into the data folder. Each existing
        /// segment is matched without regard to case, so "Media" and "/media" name the same folder.
        /// </summary>
        public string MapVirtualPath(string virtualPath)
        {
            var root = CmsDataPhysicalPath;
            var rel = (virtualPath ?? "").Replace('\\', '/').TrimStart('~').Trim('/');
            var result = root;
            foreach (var segment in rel.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (segment == "." ) continue;
                if (segment == "..") throw new ArgumentException($"Path '{virtualPath}' leaves the data folder.");
                var candidate = Path.Combine(result, segment);
                if (!File.Exists(candidate) && !Directory.Exists(candidate) && Directory.Exists(result))
                {
                    var match = Directory.EnumerateFileSystemEntries(result)
                        .FirstOrDefault(it => string.Equals(Path.GetFileName(it), segment, StringComparison.OrdinalIgnoreCase));
                    if (match != null) candidate = match;
                }
                result = candidate;
            }
            return result;
        }

        /// <summary>A service from the root provider (null when missing or before start).</summary>
        public static T GetService<T>() => ServiceProvider == null ? default : ServiceProvider.GetService<T>();

        /// <summary>
        /// A keyed service: first a service registered with the key, then one of the registered
        /// services of <typeparamref name="T"/> whose <c>_DependencyKey</c> equals the key.
        /// </summary>
        public static T GetService<T>(object key)
        {
            if (ServiceProvider == null) return default;
            if (ServiceProvider is IKeyedServiceProvider keyed)
            {
                try
                {
                    var found = keyed.GetKeyedService<T>(key);
                    if (found != null) return found;
                }
                catch (InvalidOperationException) { }
            }
            foreach (var service in ServiceProvider.GetServices<T>())
            {
                var prop = service?.GetType().GetProperty("_DependencyKey");
                if (prop != null && Equals(prop.GetValue(service)?.ToString(), key?.ToString())) return service;
            }
            return default;
        }
    }

    /// <summary>Work done once at start, when the root service provider is known.</summary>
    public interface IDataInitializer
    {
        void Initialize(IServiceProvider services);
    }
}
