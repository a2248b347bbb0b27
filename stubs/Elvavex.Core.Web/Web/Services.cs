// Stand-in for the framework: the admin's services (custom admin pages, layout, sidebar, keyed services, file upload, scripts).
using System.Reflection;
using Elvavex.Common;
using Elvavex.Web.Config;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Elvavex
{
    /// <summary>An entry of the admin sidebar; Icon is an icon name or number.</summary>
    public class SidebarItem
    {
        public string Text { get; set; }
        public string To { get; set; }
        public object Icon { get; set; }
        public List<SidebarItem> SubItems { get; set; }
    }
}

namespace Elvavex.Common
{
    /// <summary>A service that answers whether it is the one for a key (0 = yes).</summary>
    public interface IKeyService<TKey>
    {
        int CompareKey(TKey compareTo);
    }

    /// <summary>
    /// Finds the service for a key among the registered TService: a keyed registration, or one
    /// that says it has the key (IKeyService).
    /// </summary>
    public class KeyDependencyFactory<TService, TKey> where TService : class
    {
        private readonly IServiceProvider serviceProvider;

        public KeyDependencyFactory(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public TService Get(TKey key)
        {
            if (key == null) return null;
            return serviceProvider.GetKeyedService<TService>(key)
                ?? GetAll().FirstOrDefault(it => it is IKeyService<TKey> keyed && keyed.CompareKey(key) == 0);
        }

        public IEnumerable<TService> GetAll() => serviceProvider.GetServices<TService>();
    }
}

namespace Elvavex.SysAdmin.Models
{
    /// <summary>An entry of the dev admin's head menu, with its child entries.</summary>
    [Serializable]
    public class NavItem
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public string PageUrl { get; set; }
        public string IconClass { get; set; }
        public List<NavItem> Items { get; set; } = new();
    }
}


namespace Elvavex.Web.Services
{
    /// <summary>The admin layout's page buttons, set by the shown page.</summary>
    public interface IAdminService
    {
        Func<RenderFragment> LayoutButtons { get; set; }
        Func<Task> LayoutChangeRequest { get; set; }
        RenderFragment RenderIcon(object iconName);
    }

    /// <summary>What a custom admin page tells about itself.</summary>
    public class AdminPageContext
    {
        public string PageTitle { get; set; }
    }

    /// <summary>A custom admin page (/admin/page/{key}) that a module registers under its key.</summary>
    public interface IAdminPageService
    {
        AdminPageContext PageContext { get; }
        /// <summary>The page's buttons in the layout's head.</summary>
        RenderFragment Head { get; }
        RenderFragment Body { get; }
        /// <summary>The address segments after the key.</summary>
        string[] RequestParameters { get; set; }
    }

    /// <summary>
    /// The admin's host page parts (head, body start, scripts) and the registered custom admin
    /// pages with the assemblies their routable components come from.
    /// </summary>
    public class AdminPageService
    {
        private readonly KeyDependencyFactory<IAdminPageService, string> pageServices;

        public AdminPageService(KeyDependencyFactory<IAdminPageService, string> pageServices)
        {
            this.pageServices = pageServices;
        }

        /// <summary>Assemblies whose routable components the admin router adds to its own.</summary>
        public List<Assembly> AditionalRouterAssemblies { get; } = new();

        public IAdminPageService GetPageService(string key) => pageServices.Get(key);

        public virtual Task<IHtmlContent> HtmlHead(IHtmlHelper htmlHelper) => Task.FromResult<IHtmlContent>(new HtmlString("<meta charset=\"utf-8\" />\n<title>Admin</title>\n<base href=\"/\" />\n"));

        public virtual Task<IHtmlContent> HtmlBodyStart(IHtmlHelper htmlHelper) => Task.FromResult<IHtmlContent>(HtmlString.Empty);

        public virtual Task<IHtmlContent> HtmlScripts(IHtmlHelper htmlHelper) => Task.FromResult<IHtmlContent>(new HtmlString("<script src=\"/_framework/blazor.server.js\"></script>\n<script src=\"/_content/elvavex.core.web/js/web-tools.min.js\"></script>\n"));
    }

    /// <summary>A source of admin sidebar entries.</summary>
    public interface ISidebarItemService
    {
        IEnumerable<SidebarItem> GetSidebarItems();
    }

    /// <summary>The admin sidebar: the entries of every registered ISidebarItemService.</summary>
    public class SidebarService
    {
        private readonly IServiceProvider serviceProvider;

        public SidebarService(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public IEnumerable<ISidebarItemService> GetAllServices() => serviceProvider.GetServices<ISidebarItemService>();

        public List<SidebarItem> GetSidebarItems() => GetAllServices().SelectMany(it => it.GetSidebarItems() ?? []).ToList();
    }

    /// <summary>The admin's own entries: dashboard and file manager.</summary>
    public class AdminSidebarItems : ISidebarItemService
    {
        public IEnumerable<SidebarItem> GetSidebarItems() =>
        [
            new SidebarItem { Text = "Nástěnka", To = "/admin", Icon = "fas fa-home" },
            new SidebarItem { Text = "Správce souborů", To = "/admin/file-manager", Icon = "fas fa-folder" }
        ];
    }

    /// <summary>The posted forms of the base site, under one "Formuláře" entry (key "Form").</summary>
    public class FormSidebarItems : ISidebarItemService, IKeyService<string>
    {
        public int CompareKey(string compareTo) => string.Compare("Form", compareTo, StringComparison.OrdinalIgnoreCase);

        public IEnumerable<SidebarItem> GetSidebarItems()
        {
            var forms = Elvavex.Helpers.PersistableHelper.All(new Elvavex.WebModules.Configs.FormPostedConfig { SiteName = "base", UUID = "*" })
                .Select(it => new SidebarItem { Text = string.IsNullOrEmpty(it.MenuTitle) ? it.ModuleKey : it.MenuTitle, To = $"/admin/forms/{it.SiteName}/{it.ModuleKey}" })
                .ToList();
            if (forms.Count == 0) return [];
            return [new SidebarItem { Text = "Formuláře", Icon = "fas fa-envelope", SubItems = forms }];
        }
    }

    /// <summary>Calls of the framework's page scripts (web-tools.js).</summary>
    public class JavascriptService
    {
        private readonly IJSRuntime jsRuntime;
        private readonly ILogger<JavascriptService> logger;

        public JavascriptService(IJSRuntime jsRuntime, ILogger<JavascriptService> logger)
        {
            this.jsRuntime = jsRuntime;
            this.logger = logger;
        }

        /// <summary>Runs the page's load handlers again, for the markup the circuit has just rendered.</summary>
        public async Task RerunAppload()
        {
            try
            {
                await jsRuntime.InvokeVoidAsync("webTools.rerunAppload");
            }
            catch (JSException ex)
            {
                logger.LogWarning(ex, "webTools.rerunAppload failed");
            }
        }
    }

    /// <summary>Prepares the text of the front editors for storing.</summary>
    public class HtmlEditorService
    {
        /// <summary>Plain text keeps one trimmed line; HTML is kept as it is.</summary>
        public string PrepareText(string text, HtmlEditorType type)
        {
            if (text == null) return null;
            if (type != HtmlEditorType.TextOnly) return text;
            return string.Join(" ", text.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)).Trim();
        }
    }

    /// <summary>Renders components to HTML text, for mails and previews.</summary>
    public class WebRazorHelper
    {
        private readonly IServiceProvider serviceProvider;
        private readonly ILoggerFactory loggerFactory;

        public WebRazorHelper(IServiceProvider serviceProvider, ILoggerFactory loggerFactory)
        {
            this.serviceProvider = serviceProvider;
            this.loggerFactory = loggerFactory;
        }

        public async Task<string> RenderComponentAsync<TComponent>(IDictionary<string, object> parameters = null) where TComponent : IComponent
        {
            await using var renderer = new HtmlRenderer(serviceProvider, loggerFactory);
            return await renderer.Dispatcher.InvokeAsync(async () =>
            {
                var view = parameters == null ? ParameterView.Empty : ParameterView.FromDictionary(parameters);
                var output = await renderer.RenderComponentAsync<TComponent>(view);
                return output.ToHtmlString();
            });
        }
    }

    /// <summary>An uploaded file.</summary>
    public interface IFileUploadInfo
    {
        DateTime LastModified { get; }
        string Name { get; }
        long Size { get; }
        string Type { get; }
        Task WriteToStreamAsync(Stream stream);
        Stream OpenReadStream(long maxUploadSize = 5000000L);
    }

    /// <summary>What a multi-file upload gives its owner: how to open it and where files go.</summary>
    public class MultifileInitArgs
    {
        public Func<Task> Open { get; set; }
        public Func<IFileUploadInfo, Task> Uploaded { get; set; }
        public string[] AllowedExtensions { get; set; }
    }

    /// <summary>The admin's file manager and multi-file upload.</summary>
    public interface IFileManagerService
    {
        RenderFragment RenderManager(Func<string, Task> onFileSelect);
        RenderFragment RenderMultifileUpload(Func<MultifileInitArgs, Task> init);
    }
}
