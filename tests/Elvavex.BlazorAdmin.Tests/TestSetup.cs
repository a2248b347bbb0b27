using Bunit;
using Elvavex.BlazorAdmin;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// The framework's Environment is static: one data folder for the whole run, one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elvavex.BlazorAdmin.Tests
{
    /// <summary>The data folder shared by every test of the run.</summary>
    public static class TestData
    {
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "elvavex-tests-" + Guid.NewGuid().ToString("N"));

        static TestData() => System.Environment.SetEnvironmentVariable("Elvavex__DataPath", DataPath);

        public static IConfiguration Configuration => new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["Elvavex:DataPath"] = DataPath })
            .Build();
    }

    /// <summary>
    /// A bUnit context with the program's own registration: the framework stand-in's services and
    /// AddBlazorAdmin, then the framework started on them.
    /// </summary>
    public class AdminTestContext : BunitContext
    {
        // Background work (progress actions, uploads) may be slow on a busy machine.
        static AdminTestContext() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

        /// <param name="addServices">Registers a test's own services before the framework starts.</param>
        public AdminTestContext(Action<IServiceCollection> addServices = null)
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.AddElvavexCore(TestData.Configuration);
            // What the host gives the front components: its lifetime, the prerender's state and the signed-in user.
            Services.AddSingleton<Microsoft.Extensions.Hosting.IHostApplicationLifetime, Microsoft.Extensions.Hosting.Internal.ApplicationLifetime>();
            this.AddBunitPersistentComponentState();
            Authorization = this.AddAuthorization();
            Services.AddBlazorAdmin();
            Services.AddLogging();
            addServices?.Invoke(Services);
            Elvavex.Environment.Init(Services, TestData.Configuration);
        }

        /// <summary>The signed-in user of the components (none at first).</summary>
        public Bunit.TestDoubles.BunitAuthorizationContext Authorization { get; }
    }

    /// <summary>The host stand-in started in memory on the shared data folder.</summary>
    public class HostFactory : WebApplicationFactory<Program>
    {
        static HostFactory() => _ = TestData.DataPath;

        public HttpClient CreateBrowser() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, HandleCookies = true });
    }
}
