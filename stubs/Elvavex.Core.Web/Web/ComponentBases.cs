// Stand-in for the framework: the component bases of the admin app and of the front (public page) components.
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.State;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.RenderTree;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Elvavex
{
    /// <summary>
    /// A component whose RenderFragment parameters (Header, Content...) can also be given as
    /// children of its ChildContent that carry a Name and their own ChildContent (ContentProperty).
    /// </summary>
    public abstract class ContentsComponentBase : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        public override Task SetParametersAsync(ParameterView parameters)
        {
            parameters.SetParameterProperties(this);
            fillContents();
            return base.SetParametersAsync(ParameterView.Empty);
        }

        /// <summary>Runs ChildContent into a scratch builder and takes each named child's content.</summary>
#pragma warning disable BL0006 // the render tree frames are read only to find the named children
        private void fillContents()
        {
            if (ChildContent == null) return;
            using var scratch = new RenderTreeBuilder();
            ChildContent(scratch);
            var frames = scratch.GetFrames();
            for (int i = 0; i < frames.Count; i++)
            {
                if (frames.Array[i].FrameType != RenderTreeFrameType.Component) continue;
                string name = null;
                RenderFragment content = null;
                int end = i + frames.Array[i].ComponentSubtreeLength;
                for (int j = i + 1; j < end && frames.Array[j].FrameType == RenderTreeFrameType.Attribute; j++)
                {
                    if (frames.Array[j].AttributeName == "Name") name = frames.Array[j].AttributeValue as string;
                    if (frames.Array[j].AttributeName == "ChildContent") content = frames.Array[j].AttributeValue as RenderFragment;
                }
                if (string.IsNullOrEmpty(name)) continue;
                var property = GetType().GetProperty(name);
                if (property != null && property.CanWrite && property.PropertyType == typeof(RenderFragment))
                    property.SetValue(this, content);
            }
        }
#pragma warning restore BL0006
    }
}

namespace Elvavex.Web.Components
{
    /// <summary>
    /// The root of a Blazor app on a page: it gets the session key and the front request of the
    /// page that rendered it, and hands the request on to FrontRequestInfoService of the circuit.
    /// </summary>
    public abstract class ElvavexAppBase : ComponentBase
    {
        [Parameter] public string SessionKey { get; set; }
        [Parameter] public FrontRequestInfo FrontInfo { get; set; }

        [Inject] protected FrontRequestInfoService frontRequestInfoService { get; set; }
        [Inject] protected AdminPageService AdminPageService { get; set; }
        [Inject] protected SessionStateService sessionStateService { get; set; }

        protected override void OnParametersSet()
        {
            sessionStateService.SetSessionKey(SessionKey);
            if (FrontInfo != null) frontRequestInfoService.SetState(FrontInfo);
            else FrontInfo = frontRequestInfoService.GetState();
            base.OnParametersSet();
        }
    }

    /// <summary>
    /// A component of the public page: it knows the page's site, page and signed-in admin, can hold
    /// back renders while it loads, and can keep data from the prerender for the live circuit.
    /// </summary>
    public abstract class FrontComponentBase : ComponentBase, IDisposable
    {
        [Inject] protected FrontRequestInfoService frontRequestInfoService { get; set; }
        [Inject] protected FrontHtmlService frontHtmlService { get; set; }
        [Inject] protected IModalService modalService { get; set; }
        [Inject] protected IJSRuntime jsRuntime { get; set; }
        [Inject] protected PersistentComponentState PrerenderState { get; set; }

        protected Site site;
        protected Page page;
        protected bool isAdmin;
        protected bool isSysadmin;

        /// <summary>True once site, page and user are known.</summary>
        public bool StateLoaded { get; private set; }

        private int renderHolds;
        private PersistingComponentStateSubscription? persisting;

        private bool requestRead;

        /// <summary>Site, page and user are read before anything else, so OnInitialized can use them.</summary>
        public override Task SetParametersAsync(ParameterView parameters)
        {
            if (!requestRead)
            {
                requestRead = true;
                var info = frontRequestInfoService.GetState();
                site = frontRequestInfoService.GetSite();
                page = frontRequestInfoService.GetPage();
                isAdmin = info?.IsAdmin ?? false;
                isSysadmin = info?.IsSysAdmin ?? false;
            }
            return base.SetParametersAsync(parameters);
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            var key = getPrerenderCacheKey();
            if (key != null && !RendererInfo.IsInteractive)
                persisting = PrerenderState.RegisterOnPersisting(() => saveDataInPrerender(key));
            StateLoaded = true;
        }

        /// <summary>Renders are skipped until the returned object is disposed.</summary>
        protected IDisposable withoutRender()
        {
            renderHolds++;
            return new RenderHold(this);
        }

        protected override bool ShouldRender() => renderHolds == 0;

        /// <summary>The key under which saveDataInPrerender keeps data; null keeps nothing.</summary>
        protected virtual string getPrerenderCacheKey() => null;

        /// <summary>Called at the end of the prerender to keep data for the live circuit.</summary>
        protected virtual Task saveDataInPrerender(string key) => Task.CompletedTask;

        protected RenderFragment ComponentLoading() => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dev-component-loading");
            builder.AddContent(2, "Načítám...");
            builder.CloseElement();
        };

        protected async Task reloadPage() => await jsRuntime.InvokeVoidAsync("webTools.reloadPage");

        public virtual void Dispose() => persisting?.Dispose();

        private sealed class RenderHold(FrontComponentBase owner) : IDisposable
        {
            private bool released;

            public void Dispose()
            {
                if (released) return;
                released = true;
                owner.renderHolds--;
            }
        }
    }

    /// <summary>An HTML (or plain text) editor: a textarea, or a text box for TextOnly.</summary>
    public class DevHtmlEditor : ComponentBase
    {
        [Parameter] public string Value { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public HtmlEditorType EditorType { get; set; }
        [Parameter] public int Rows { get; set; } = 8;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            bool textOnly = EditorType == HtmlEditorType.TextOnly;
            builder.OpenElement(0, textOnly ? "input" : "textarea");
            if (textOnly) builder.AddAttribute(1, "type", "text");
            else builder.AddAttribute(2, "rows", Rows);
            builder.AddAttribute(3, "class", "form-control dev-html-editor" + (textOnly ? " text-only" : ""));
            builder.AddAttribute(4, "value", Value);
            builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, changed));
            builder.CloseElement();
        }

        private async Task changed(ChangeEventArgs e)
        {
            Value = e.Value?.ToString();
            await ValueChanged.InvokeAsync(Value);
        }
    }
}

namespace Elvavex.Web.Components.Front
{
    /// <summary>
    /// An in-place editor of one stored item on the public page: it shows the item's text, and an
    /// admin can edit it there and save it. Subclasses say how the item is made and read.
    /// </summary>
    public abstract class FrontHtmlEditorBase<T> : FrontComponentBase where T : ISitePersistable, new()
    {
        /// <summary>The text shown while no item is stored.</summary>
        [Parameter] public string Value { get; set; }
        /// <summary>Who may edit; by default every signed-in admin.</summary>
        [Parameter] public bool? AllowEdit { get; set; }
        [Inject] protected HtmlEditorService htmlEditorService { get; set; }

        public HtmlEditorType EditorType { get; set; } = HtmlEditorType.ClassicRTE;

        /// <summary>The stored item, or null while none is stored.</summary>
        protected T Current { get; set; }

        protected string className => typeof(T).Name.ToLowerInvariant();

        private bool editing;
        private string editText;

        protected abstract string getText(T item);
        protected abstract Task setText(T item, string text);
        protected abstract T createDummy();

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            load();
        }

        private void load()
        {
            var actual = createDummy().AsActual();
            Current = actual == null || actual.IsDummy ? default : actual;
        }

        protected virtual bool canEdit => AllowEdit ?? isAdmin;

        protected virtual bool isEmpty() => string.IsNullOrWhiteSpace(getContent().Value);

        protected virtual MarkupString getContent() => (MarkupString)((Current == null ? Value : getText(Current)) ?? "");

        public virtual string GetEditClasses() => $"dev-editable dev-{className}" + (editing ? " editing" : "") + (isEmpty() ? " empty" : "");

        protected void startEdit()
        {
            // A label is edited as stored, not as its text formatted with the parameters.
            editText = Current == null ? Value : Current is Label label ? label.Value : getText(Current);
            editing = true;
        }

        protected async Task save()
        {
            try
            {
                var item = Current == null ? createDummy() : Current;
                await setText(item, htmlEditorService.PrepareText(editText, EditorType));
                load();
                if (Current == null && item != null && !item.IsDummy) Current = item;
                editing = false;
            }
            catch (Exception ex)
            {
                await modalService.ShowExceptionAsync(ex);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!StateLoaded)
            {
                builder.AddContent(0, ComponentLoading());
                return;
            }
            bool inline = EditorType == HtmlEditorType.TextOnly;
            builder.OpenElement(1, inline ? "span" : "div");
            builder.AddAttribute(2, "class", "dev-component " + GetEditClasses());
            if (editing)
            {
                builder.OpenComponent<DevHtmlEditor>(3);
                builder.AddComponentParameter(4, "Value", editText);
                builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => editText = v));
                builder.AddComponentParameter(6, "EditorType", EditorType);
                builder.CloseComponent();
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "dev-edit-buttons");
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "type", "button");
                builder.AddAttribute(11, "class", "btn btn-primary btn-sm mr-1");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
                builder.AddContent(13, "Uložit");
                builder.CloseElement();
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "type", "button");
                builder.AddAttribute(16, "class", "btn btn-secondary btn-sm");
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => editing = false));
                builder.AddContent(18, "Zrušit");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                if (canEdit)
                {
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "dev-edit-btn");
                    builder.AddAttribute(21, "title", "Upravit");
                    builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, startEdit));
                    builder.AddMarkupContent(23, "<i class=\"fas fa-pen\"></i>");
                    builder.CloseElement();
                }
                builder.AddContent(24, getContent());
            }
            builder.CloseElement();
        }
    }

    /// <summary>Status of a long action: counts and positions of the main and the inner steps.</summary>
    public class ProgressStatus
    {
        public int MainCount { get; set; }
        public int MainIndex { get; set; }
        public int SlaveCount { get; set; }
        public int SlaveIndex { get; set; }
        public bool Finished { get; set; }
    }

    /// <summary>
    /// Progress of a long action with a log of messages; the subclass renders it. A MainCount of
    /// -1 means the length is unknown.
    /// </summary>
    public class ProgressComponent : ComponentBase
    {
        public ProgressStatus Status { get; } = new ProgressStatus();

        /// <summary>The log as HTML, newest message first.</summary>
        protected System.Text.StringBuilder log { get; } = new System.Text.StringBuilder();

        protected int main => percent(Status.MainIndex, Status.MainCount);

        protected int slave => percent(Status.SlaveIndex, Status.SlaveCount);

        private static int percent(int index, int count) => count > 0 ? (int)Math.Round(100.0 * index / count) : 0;

        public async Task AddMessage(string message, MessageLevel level = default)
        {
            addToLog(message, level);
            await InvokeAsync(StateHasChanged);
        }

        public string GetLog() => log.ToString();

        public async Task Finish(string message = null)
        {
            if (!string.IsNullOrEmpty(message)) addToLog(message, default);
            Status.Finished = true;
            await InvokeAsync(StateHasChanged);
        }

        public Task Refresh() => InvokeAsync(StateHasChanged);

        private void addToLog(string message, MessageLevel level)
        {
            string name = level.ToString().ToLowerInvariant();
            string css = "level-" + name;
            if (name.StartsWith("warn")) css += " text-warning";
            else if (name is "error" or "exception" or "danger") css += " text-danger";
            log.Insert(0, $"<div class=\"{css}\">{DateTime.Now:HH:mm:ss} {message}</div>");
        }
    }
}

namespace Elvavex.Web.Components.Admin
{
    /// <summary>
    /// An admin page whose content a site can replace: the HTML block named CodeName of the site,
    /// when it has text, is shown instead of the default child content.
    /// </summary>
    public class TemplatedAdminPage : ComponentBase
    {
        [Parameter] public string SiteName { get; set; } = "base";
        [Parameter] public string CodeName { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        private string template;

        protected override void OnParametersSet()
        {
            template = null;
            if (string.IsNullOrEmpty(CodeName)) return;
            var block = new HtmlBlock(new Site(SiteName ?? "base"), CodeName).AsActual();
            if (block != null && !block.IsDummy) template = block.Body;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "templated-admin-page");
            if (!string.IsNullOrWhiteSpace(template)) builder.AddMarkupContent(2, template);
            else builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }
    }
}

namespace Elvavex.Web.Config
{
    /// <summary>How the front editors edit text: full HTML, or one line of plain text.</summary>
    public enum HtmlEditorType
    {
        ClassicRTE,
        TextOnly
    }
}
