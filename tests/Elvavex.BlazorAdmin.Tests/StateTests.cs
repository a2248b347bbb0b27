/*
 * Resolves the IStateStore instances for AppState and ProgressState from the AdminTestContext
 * services and dispatches the admin's actions to them. After each dispatch it reads State back to
 * check what the registered reducers produced. Each test gets its own context, so no state carries
 * over between tests.
 */
using Elvavex.BlazorAdmin.State;
using Elvavex.BlazorAdmin.State.Actions;
using Elvavex.Sites;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.BlazorAdmin.Tests
{
    /// <summary>The two state stores with the admin's reducers, as the start registers them.</summary>
    public class StateTests : IDisposable
    {
        readonly AdminTestContext context = new();

        /// <summary>
        /// The tests dispatch through one call and read through another. They rely on repeated
        /// resolution returning the same store.
        /// </summary>
        IStateStore<T> store<T>() => context.Services.GetRequiredService<IStateStore<T>>();

        [Fact]
        public void SelectingASiteFillsSitePageAndRepository()
        {
            var site = new Site("base") { Repository = "repo" };
            store<AppState>().Dispatch(new SelectSiteAction(site, new Elvavex.Web.Models.Page(site, "home")));

            var state = store<AppState>().State;
            // The site name, the page name and the site's Repository are all copied into the state
            // by a single action.
            Assert.Equal(("base", "home", "repo"), (state.CurrentSite, state.CurrentPage, state.CurrentRepository));

            // Selecting a site without a page clears the current page.
            store<AppState>().Dispatch(new SelectSiteAction(site));
            Assert.Null(store<AppState>().State.CurrentPage);
        }

        [Fact]
        public void ProgressRunsFromStartToStopAndKeepsItsMessages()
        {
            var progress = store<ProgressState>();
            // This message comes before the start, and starting a run drops it.
            progress.Dispatch(new ProgressMessageAction("old run", MessageType.Info));
            progress.Dispatch(new StartProgressAction { Title = "Work", Count = 4 });
            progress.Dispatch(new ProgressMessageAction("first step", MessageType.Info));
            progress.Dispatch(new ChangeProgressAction { Progress = 2 });

            var state = progress.State;
            Assert.True(state.IsProgress);
            // The Count given at start becomes the maximum that GetMax returns.
            Assert.Equal((2, 4, "Work"), (state.Progress, state.GetMax(), state.Title));
            var info = state.GetInfo().Value;
            Assert.Contains("first step", info);
            Assert.DoesNotContain("old run", info);

            // Stopping ends the run but keeps its messages and adds the stop text to them.
            progress.Dispatch(new StopProgressAction("done"));
            Assert.False(progress.State.IsProgress);
            Assert.Contains("done", progress.State.GetInfo().Value);
            Assert.Contains("first step", progress.State.GetInfo().Value);
        }

        [Fact]
        public void AnExceptionAddsItsInnerMessagesToo()
        {
            var progress = store<ProgressState>();
            // The outer message is HTML-encoded and marked as an error, while each inner
            // exception's message is added as a warning.
            progress.Dispatch(new ProgressExceptioAction(new Exception("outer <b>", new Exception("inner cause"))));

            var info = progress.State.GetInfo().Value;
            Assert.Contains("progress-info error", info);
            Assert.Contains("outer &lt;b&gt;", info);
            Assert.Contains("progress-info warning", info);
            Assert.Contains("inner cause", info);
        }

        public void Dispose() => context.Dispose();
    }
}
