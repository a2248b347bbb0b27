// Stand-in for the framework: the front request (site, page, user), its SEO and the head/script tags of the public page.
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Elvavex.Authentication;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using System.Security.Claims;
using Elvavex.Web.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;

namespace Elvavex.Web.Services
{
    /// <summary>What the page being shown is: its site, page, address and signed-in user.</summary>
    public class FrontRequestInfo
    {
        public string SiteName { get; set; } = "base";
        /// <summary>The page's full name; empty for the home page.</summary>
        public string PageName { get; set; }
        public string Url { get; set; }
        public string UserName { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsSysAdmin { get; set; }
    }

    /// <summary>
    /// The front request of the current scope: read from the HTTP request while the page is
    /// rendered on the server, and handed on (SetState) to the circuit of the live components.
    /// </summary>
    public class FrontRequestInfoService
    {
        private readonly HttpContextService httpContextService;
        private readonly IServiceProvider serviceProvider;
        private FrontRequestInfo state;
        private Site site;
        private Page page;

        public FrontRequestInfoService(HttpContextService httpContextService, IServiceProvider serviceProvider)
        {
            this.httpContextService = httpContextService;
            this.serviceProvider = serviceProvider;
        }

        /// <summary>The request; inside a circuit that was given none, the signed-in user of the circuit on the home page.</summary>
        public FrontRequestInfo GetState()
        {
            if (state != null) return state;
            var context = httpContextService.GetContext();
            if (context != null) return state = fromUser(context.User, context.Request.Path.Value, context.Request.Path + context.Request.QueryString);
            var auth = serviceProvider.GetService<AuthenticationStateProvider>();
            if (auth == null) return null;
            try { return state = fromUser(AsyncHelper.AsyncResult(auth.GetAuthenticationStateAsync()).User, null, null); }
            catch (InvalidOperationException) { return null; }
        }

        public void SetState(FrontRequestInfo info)
        {
            state = info;
            site = null;
            page = null;
        }

        public Site GetSite()
        {
            if (site == null && GetState() != null)
            {
                var name = string.IsNullOrEmpty(state.SiteName) ? "base" : state.SiteName;
                site = new Site(name).AsActual() ?? new Site(name);
            }
            return site;
        }

        /// <summary>The shown page; the site's first page stands for the home page.</summary>
        public Page GetPage()
        {
            if (page != null || GetSite() == null) return page;
            if (!string.IsNullOrEmpty(state.PageName))
            {
                var found = new Page(site, state.PageName).AsActual();
                page = found == null || found.IsDummy ? null : found;
            }
            else page = PersistableHelper.All(new Page(site, "*")).Where(it => string.IsNullOrEmpty(it.ParentName))
                .OrderBy(it => it.Order).ThenBy(it => it.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault();
            return page;
        }

        private static FrontRequestInfo fromUser(ClaimsPrincipal user, string path, string url)
        {
            path = path?.Trim('/') ?? "";
            return new FrontRequestInfo
            {
                SiteName = "base",
                PageName = path.Contains('/') ? null : Uri.UnescapeDataString(path),
                Url = url,
                UserName = user?.Identity?.IsAuthenticated == true ? user.Identity.Name : null,
                IsAdmin = user != null && (user.IsInRole(AuthHelper.WebAdminRole) || user.IsInRole(AuthHelper.SystemAdminRole)),
                IsSysAdmin = user != null && user.IsInRole(AuthHelper.SystemAdminRole)
            };
        }
    }

    /// <summary>The HTTP request of the scope; null inside a live circuit.</summary>
    public class HttpContextService
    {
        private readonly IHttpContextAccessor accessor;

        public HttpContextService(IHttpContextAccessor accessor)
        {
            this.accessor = accessor;
        }

        public HttpContext GetContext()
        {
            var context = accessor.HttpContext;
            // The circuit's own connection is no page request.
            if (context == null || context.WebSockets.IsWebSocketRequest || context.Request.Path.StartsWithSegments("/_blazor")) return null;
            return context;
        }
    }

    /// <summary>A value of the scope that tells when it changes.</summary>
    public interface INotifyChangeService<T>
    {
        T Value { get; }
        void Set(T value);
        event Action<T> Changed;
    }

    public class NotifyChangeService<T> : INotifyChangeService<T>
    {
        public T Value { get; private set; }
        public event Action<T> Changed;

        public void Set(T value)
        {
            Value = value;
            Changed?.Invoke(value);
        }
    }

    /// <summary>Style links of the page, each once, in order.</summary>
    public class CssBundlingService
    {
        public IHtmlContent Render(IEnumerable<string> urls)
        {
            var sb = new StringBuilder();
            foreach (var url in urls.Where(it => !string.IsNullOrWhiteSpace(it)).Distinct())
                sb.Append("<link href=\"").Append(WebUtility.HtmlEncode(url)).Append("\" rel=\"stylesheet\" />\n");
            return new HtmlString(sb.ToString());
        }
    }

    /// <summary>Script tags of the page, each once, in order.</summary>
    public class JsBundlingService
    {
        public IHtmlContent Render(IEnumerable<string> urls)
        {
            var sb = new StringBuilder();
            foreach (var url in urls.Where(it => !string.IsNullOrWhiteSpace(it)).Distinct())
                sb.Append("<script src=\"").Append(WebUtility.HtmlEncode(url)).Append("\"></script>\n");
            return new HtmlString(sb.ToString());
        }
    }

    /// <summary>
    /// The public page's HTML parts: head (title and SEO meta tags, styles), scripts, its SEO,
    /// and the custom controls that templates place by control type.
    /// </summary>
    public class FrontHtmlService
    {
        protected readonly INotifyChangeService<FrontSeo> seoService;
        protected readonly HttpContextService httpContextService;
        protected readonly CssBundlingService cssBundlingService;
        protected readonly JsBundlingService jsBundlingService;
        protected readonly INotifyChangeService<FrontScripts> frontScripts;
        protected readonly INotifyChangeService<FrontStyles> frontStyles;
        protected readonly IElvavexAuthService authService;
        protected readonly FrontRequestInfoService frontRequestInfoService;
        protected readonly IStateManager stateManager;
        protected readonly EditableService editableService;

        public FrontHtmlService(INotifyChangeService<FrontSeo> seoService, HttpContextService httpContextService, CssBundlingService cssBundlingService, JsBundlingService jsBundlingService, INotifyChangeService<FrontScripts> frontScripts, INotifyChangeService<FrontStyles> frontStyles, IElvavexAuthService authService, FrontRequestInfoService frontRequestInfoService, IStateManager stateManager, EditableService editableService)
        {
            this.seoService = seoService;
            this.httpContextService = httpContextService;
            this.cssBundlingService = cssBundlingService;
            this.jsBundlingService = jsBundlingService;
            this.frontScripts = frontScripts;
            this.frontStyles = frontStyles;
            this.authService = authService;
            this.frontRequestInfoService = frontRequestInfoService;
            this.stateManager = stateManager;
            this.editableService = editableService;
        }

        /// <summary>The SEO of the shown page; made from the page's stored SEO on first use.</summary>
        public FrontSeo GetSeo()
        {
            if (seoService.Value == null)
            {
                var page = frontRequestInfoService.GetPage();
                seoService.Set(FrontSeo.Create(page == null ? null : Seo.Get(page, frontRequestInfoService), page));
            }
            return seoService.Value;
        }

        /// <summary>
        /// Notes the item the page shows as the SEO's source; an HTML block with no description
        /// set gives the description from its text.
        /// </summary>
        public Task SetSeoForModel(object model, Site site, string title, SeoSetType type)
        {
            var seo = GetSeo();
            seo.SetterModel = model;
            if (model is ContentBase content)
            {
                seo.SetterSchema = content.SchemaName;
                seo.SetterUUID = content.UUID;
            }
            if (string.IsNullOrEmpty(seo.HtmlTitle) && !string.IsNullOrEmpty(title)) seo.HtmlTitle = title;
            if (string.IsNullOrEmpty(seo.HtmlDescription) && type == SeoSetType.HtmlBlock && model is HtmlBlock block)
                seo.HtmlDescription = Seo.Describe(block.Body);
            seoService.Set(seo);
            return Task.CompletedTask;
        }

        public void AddStyle(string url) => add(frontStyles, url, () => new FrontStyles());

        public void AddScript(string url) => add(frontScripts, url, () => new FrontScripts());

        private static void add<T>(INotifyChangeService<T> service, string url, Func<T> create) where T : FrontLinks
        {
            var links = service.Value ?? create();
            if (!links.Urls.Contains(url)) links.Urls.Add(url);
            service.Set(links);
        }

        /// <summary>Title, description, keywords and canonical link of the page, then its styles.</summary>
        public IHtmlContent HtmlHead()
        {
            var seo = GetSeo();
            var page = frontRequestInfoService.GetPage();
            var sb = new StringBuilder();
            var title = !string.IsNullOrEmpty(seo.HtmlTitle) ? seo.HtmlTitle : page?.PageTitle ?? page?.Name ?? "";
            sb.Append("<title>").Append(WebUtility.HtmlEncode(title)).Append("</title>\n");
            if (!string.IsNullOrEmpty(seo.HtmlDescription)) sb.Append("<meta name=\"description\" content=\"").Append(WebUtility.HtmlEncode(seo.HtmlDescription)).Append("\" />\n");
            if (!string.IsNullOrEmpty(seo.Keywords)) sb.Append("<meta name=\"keywords\" content=\"").Append(WebUtility.HtmlEncode(seo.Keywords)).Append("\" />\n");
            if (!string.IsNullOrEmpty(seo.Canonical)) sb.Append("<link rel=\"canonical\" href=\"").Append(WebUtility.HtmlEncode(seo.Canonical)).Append("\" />\n");
            using var writer = new StringWriter();
            cssBundlingService.Render(frontStyles.Value?.Urls ?? []).WriteTo(writer, System.Text.Encodings.Web.HtmlEncoder.Default);
            sb.Append(writer);
            return new HtmlString(sb.ToString());
        }

        public IHtmlContent HtmlScripts() => jsBundlingService.Render(frontScripts.Value?.Urls ?? []);

        /// <summary>
        /// Renders the component registered for the control type ([EditableControl]), with the
        /// parameters' properties that the component has as parameters.
        /// </summary>
        public virtual RenderFragment CustomControl(string controlType, object parameters)
        {
            var type = EditableService.FindControlComponent(controlType).type ?? throw new Exception($"No component is registered for control type '{controlType}'.");
            return builder =>
            {
                builder.OpenComponent(0, type);
                if (parameters != null)
                {
                    foreach (var pi in parameters.GetType().GetProperties())
                    {
                        var target = type.GetProperty(pi.Name);
                        if (target?.GetCustomAttribute<ParameterAttribute>() != null) builder.AddAttribute(1, pi.Name, pi.GetValue(parameters));
                    }
                }
                builder.CloseComponent();
            };
        }
    }
}

namespace Elvavex.Web.Models.Mvc
{
    /// <summary>Which kind of item set the page's SEO.</summary>
    public enum SeoSetType
    {
        Page,
        HtmlBlock,
        Content
    }

    /// <summary>A page's stored SEO settings.</summary>
    public class SeoContent
    {
        public string UUID { get; set; } = Guid.NewGuid().ToString();
        public string Repository { get; set; } = "base";
        public string SiteName { get; set; }
        public string PageName { get; set; }
        public string HtmlTitle { get; set; }
        public string HtmlDescription { get; set; }
        public string Keywords { get; set; }
        public string Canonical { get; set; }
    }

    /// <summary>The SEO of the shown page: its stored settings and the item that set it.</summary>
    public class FrontSeo
    {
        public string SiteName { get; set; }
        public string PageName { get; set; }
        public string HtmlTitle { get; set; }
        public string HtmlDescription { get; set; }
        public string Keywords { get; set; }
        public string Canonical { get; set; }
        public string SetterSchema { get; set; }
        public string SetterUUID { get; set; }
        public SeoContent SeoContent { get; set; }
        public object SetterModel { get; set; }

        public FrontSeo Clone() => (FrontSeo)MemberwiseClone();

        public static FrontSeo Create(SeoContent seoContent, Page page) => new FrontSeo
        {
            SiteName = seoContent?.SiteName ?? page?.SiteName,
            PageName = seoContent?.PageName ?? page?.FullName,
            HtmlTitle = seoContent?.HtmlTitle,
            HtmlDescription = seoContent?.HtmlDescription,
            Keywords = seoContent?.Keywords,
            Canonical = seoContent?.Canonical,
            SeoContent = seoContent
        };

        /// <summary>Builds the SEO again from what was kept of it: the page's stored SEO and the setter's ids.</summary>
        public static FrontSeo Create(Page page, string setterSchema, string setterUUID, string seoUUID, string repository)
        {
            var content = page == null ? null : Seo.Get(page, null);
            if (content != null && !string.IsNullOrEmpty(seoUUID) && content.UUID != seoUUID) content = null;
            var seo = Create(content, page);
            seo.SetterSchema = setterSchema;
            seo.SetterUUID = setterUUID;
            if (content != null && !string.IsNullOrEmpty(repository)) content.Repository = repository;
            return seo;
        }
    }

    /// <summary>The pages' SEO settings, a JSON file per page in the data folder's "seo" folder.</summary>
    public static class Seo
    {
        private static string fileOf(string siteName, string pageName)
        {
            string safe(string s) => string.Concat((s ?? "").Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_'));
            return Path.Combine(Environment.Current.CmsDataPhysicalPath, "seo", safe(siteName ?? "base"), safe(pageName) + ".json");
        }

        public static SeoContent Get(Page page, Elvavex.Web.Services.FrontRequestInfoService frontRequestInfoService)
        {
            var file = fileOf(page.SiteName, page.FullName);
            return File.Exists(file) ? JsonSerializer.Deserialize<SeoContent>(File.ReadAllText(file)) : null;
        }

        public static SeoContent Create(Page page, Elvavex.Web.Services.FrontRequestInfoService frontRequestInfoService) => new SeoContent
        {
            SiteName = page.SiteName,
            PageName = page.FullName,
            HtmlTitle = page.PageTitle
        };

        /// <summary>Stores the SEO fields of the page that the FrontSeo belongs to.</summary>
        public static void Save(FrontSeo seo)
        {
            var content = seo.SeoContent ?? (seo.PageName == null ? null : readFile(seo.SiteName, seo.PageName)) ?? new SeoContent { SiteName = seo.SiteName, PageName = seo.PageName };
            content.HtmlTitle = seo.HtmlTitle;
            content.HtmlDescription = seo.HtmlDescription;
            content.Keywords = seo.Keywords;
            content.Canonical = seo.Canonical;
            var file = fileOf(content.SiteName, content.PageName);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonSerializer.Serialize(content, new JsonSerializerOptions { WriteIndented = true }));
            seo.SeoContent = content;
        }

        private static SeoContent readFile(string siteName, string pageName)
        {
            var file = fileOf(siteName, pageName);
            return File.Exists(file) ? JsonSerializer.Deserialize<SeoContent>(File.ReadAllText(file)) : null;
        }

        /// <summary>The first 160 characters of the text without its HTML.</summary>
        public static string Describe(string html)
        {
            if (string.IsNullOrEmpty(html)) return html;
            var text = WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(html, "<[^>]*>", " "));
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ").Trim();
            return text.Length <= 160 ? text : text.Substring(0, 157).TrimEnd() + "...";
        }
    }

    /// <summary>A list of URLs for the page's head or its end.</summary>
    public abstract class FrontLinks
    {
        public List<string> Urls { get; set; } = new();
    }

    public class FrontStyles : FrontLinks
    {
    }

    public class FrontScripts : FrontLinks
    {
    }
}

namespace Elvavex.Web.Models
{
    /// <summary>What the admin bar keeps from the prerender: the page's SEO and where it came from.</summary>
    public class AdminMenuModel
    {
        public Elvavex.Web.Models.Mvc.FrontSeo FrontSeo { get; set; }
        public string SeoUUID { get; set; }
        public string Repository { get; set; }
        public string SetterSchema { get; set; }
        public string SetterUUID { get; set; }
    }
}
