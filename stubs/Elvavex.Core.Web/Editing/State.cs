// Stand-in for the framework: application state (actions, reducers, stores kept per session, the component base that follows a store).
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Elvavex.Web.Services;
using Elvavex.Web.Services.State;

namespace Elvavex
{
    /// <summary>Something that happened, given to the reducers of the state.</summary>
    public interface IStateAction
    {
    }

    /// <summary>Makes the next state of T from the state and an action.</summary>
    public interface IStateReducer<T>
    {
        T Reduce(T state, IStateAction action);
        T GetInitialState();
        T Clone(T state);
        bool ShouldReduceStateForAction(object action);
    }

    /// <summary>The state of T of the current session: dispatched actions go through the registered reducer.</summary>
    public interface IStateStore<T>
    {
        T State { get; }
        /// <summary>Reduces the state with the action (when the reducer takes it), keeps it and tells the listeners.</summary>
        void Dispatch(IStateAction action);
        /// <summary>Keeps the state as it is now (after direct changes) and tells the listeners.</summary>
        Task ChangeStateAsync(string key = null);
        /// <summary>Tells the listeners again (e.g. after the state was restored).</summary>
        Task NotifyAsync(string key = null);
        /// <summary>Listeners of changes: the state and the key of the change.</summary>
        event Func<T, string, Task> StateChanged;
    }

    /// <summary>IStateStore kept in the session state, so a new circuit of the same session gets it back.</summary>
    public class StateStore<T> : IStateStore<T> where T : class
    {
        readonly IStateReducer<T> reducer;
        readonly SessionStateService session;
        readonly ILogger logger;
        readonly object sync = new();
        readonly string storageKey = "state:" + typeof(T).FullName;
        T state;

        public event Func<T, string, Task> StateChanged;

        public StateStore(IServiceProvider serviceProvider, SessionStateService session, IStateManager stateManager = null)
        {
            reducer = serviceProvider.GetService<IStateReducer<T>>();
            logger = serviceProvider.GetService<ILoggerFactory>()?.CreateLogger("StateStore");
            this.session = session;
            (stateManager as StateManager)?.Register(this);
        }

        public T State
        {
            get
            {
                lock (sync)
                {
                    if (state == null)
                    {
                        state = session?.GetValue<T>(storageKey) ?? reducer?.GetInitialState() ?? Activator.CreateInstance<T>();
                        session?.SetValue(storageKey, state);
                    }
                    return state;
                }
            }
        }

        public void Dispatch(IStateAction action)
        {
            if (reducer == null || action == null || !reducer.ShouldReduceStateForAction(action)) return;
            T current;
            lock (sync)
            {
                state = reducer.Reduce(reducer.Clone(State), action);
                session?.SetValue(storageKey, state);
                current = state;
            }
            _ = notify(current, action.GetType().Name);
        }

        public Task ChangeStateAsync(string key = null)
        {
            var current = State;
            session?.SetValue(storageKey, current);
            return notify(current, key);
        }

        public Task NotifyAsync(string key = null) => notify(State, key);

        async Task notify(T current, string key)
        {
            var handlers = StateChanged?.GetInvocationList().Cast<Func<T, string, Task>>().ToArray() ?? Array.Empty<Func<T, string, Task>>();
            foreach (var h in handlers)
            {
                try { await h(current, key); }
                catch (Exception ex) { logger?.LogError(ex, "State change listener failed: " + ex.Message); }
            }
        }
    }
}

namespace Elvavex.Web.Services
{
    /// <summary>The states of one circuit; after the first render they are announced to their components.</summary>
    public interface IStateManager
    {
        Task AfterRenderAsync(bool firstRender);
    }

    public class StateManager : IStateManager
    {
        readonly List<Func<string, Task>> stores = new();
        bool restored;

        public void Register<T>(IStateStore<T> store)
        {
            lock (stores) stores.Add(store.NotifyAsync);
        }

        /// <summary>On the first render of the circuit each store tells its components its (restored) state, with key "restore".</summary>
        public async Task AfterRenderAsync(bool firstRender)
        {
            if (!firstRender || restored) return;
            restored = true;
            Func<string, Task>[] all;
            lock (stores) all = stores.ToArray();
            foreach (var notify in all) await notify("restore");
        }
    }
}

namespace Elvavex.Web.Services.State
{
    /// <summary>The session of the user (a cookie key) and the values kept for it in memory across circuits.</summary>
    public class SessionStateService
    {
        public const string CookieName = "elvavex.session";
        static readonly TimeSpan expiration = TimeSpan.FromHours(12);
        static readonly ConcurrentDictionary<string, (DateTime used, ConcurrentDictionary<string, object> values)> sessions = new();

        readonly IHttpContextAccessor httpContextAccessor;
        string sessionKey;

        public SessionStateService(IHttpContextAccessor httpContextAccessor = null)
        {
            this.httpContextAccessor = httpContextAccessor;
        }

        /// <summary>The key from the session cookie; a new one (set as the cookie when still possible) otherwise.</summary>
        public string GetSessionKey()
        {
            if (sessionKey != null) return sessionKey;
            var http = httpContextAccessor?.HttpContext;
            if (http != null && http.Request.Cookies.TryGetValue(CookieName, out var key) && !string.IsNullOrEmpty(key))
                return sessionKey = key;
            sessionKey = Guid.NewGuid().ToString("N");
            if (http != null && !http.Response.HasStarted)
                http.Response.Cookies.Append(CookieName, sessionKey, new CookieOptions { HttpOnly = true, IsEssential = true, SameSite = SameSiteMode.Lax });
            return sessionKey;
        }

        /// <summary>Joins this circuit to a known session (e.g. the key the host page passed on).</summary>
        public void SetSessionKey(string key)
        {
            if (!string.IsNullOrEmpty(key)) sessionKey = key;
        }

        ConcurrentDictionary<string, object> values()
        {
            var now = DateTime.UtcNow;
            foreach (var old in sessions.Where(it => now - it.Value.used > expiration).Select(it => it.Key).ToList())
                sessions.TryRemove(old, out _);
            var entry = sessions.AddOrUpdate(GetSessionKey(), k => (now, new ConcurrentDictionary<string, object>()), (k, e) => (now, e.values));
            return entry.values;
        }

        public T GetValue<T>(string key, T defaultValue = default)
            => values().TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public void SetValue(string key, object value)
        {
            if (value == null) values().TryRemove(key, out _);
            else values()[key] = value;
        }
    }
}

namespace Elvavex.Web.Components
{
    /// <summary>A component following the state T of the session: State, ChangeState, and the StateHasChanged(T, key) hook.</summary>
    public abstract class StateComponent<T> : ComponentBase, IDisposable where T : class
    {
        [Inject]
        protected IStateStore<T> StateStore { get; set; }

        bool subscribed;

        protected T State => StateStore.State;

        public override Task SetParametersAsync(ParameterView parameters)
        {
            if (!subscribed && StateStore != null)
            {
                StateStore.StateChanged += onStateChanged;
                subscribed = true;
            }
            return base.SetParametersAsync(parameters);
        }

        Task onStateChanged(T state, string key) => StateHasChanged(state, key);

        /// <summary>Called when the state changed (and once after the first render); renders again by default.</summary>
        protected virtual Task StateHasChanged(T state, string key = null) => InvokeAsync(StateHasChanged);

        /// <summary>Keeps the changes made to State and tells every component following it.</summary>
        protected Task ChangeState(string key = null) => StateStore.ChangeStateAsync(key);

        protected void Dispatch(IStateAction action) => StateStore.Dispatch(action);

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender) await StateHasChanged(State, null);
        }

        public virtual void Dispose()
        {
            if (subscribed) StateStore.StateChanged -= onStateChanged;
            subscribed = false;
        }
    }
}
