/*
 * Test harness for the scheduled jobs. SitePages runs a local HTTP server that answers every page
 * fetch a job makes from an in-memory map. JobRun builds a fresh container through
 * StoreTasksModule from an in-memory configuration holding a single job, a temporary SQLite file,
 * a file folder and one tenant, and it makes that tenant current. RunAsync starts Quartz, fires
 * the job once and waits for a listener to see it end. Test parallelization is off because
 * SitePages is static and shared, and each JobRun clears it first.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Quartz;
using QuaviNia.XTime.EntityFrameworkCore;
using Volo.Abp.MultiTenancy;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaviNia.XTime.Store.Tasks.Tests
{
    /// <summary>
    /// Serves the sites' pages from 127.0.0.1; XTIME_SITE_MIRROR points every fetch here.
    /// A page is keyed by host, path and query, as in "www.example.com/a.html?page=1".
    /// </summary>
    public static class SitePages
    {
        private static readonly HttpListener Listener = new HttpListener();
        /// <summary>
        /// Keys are host plus path plus query, with no scheme or leading slash. Access is guarded
        /// by locking Pages.
        /// </summary>
        public static readonly Dictionary<string, byte[]> Pages = new Dictionary<string, byte[]>();
        /// <summary>
        /// Every key asked for, found or not, in arrival order.
        /// </summary>
        public static readonly List<string> Requests = new List<string>();

        /// <summary>
        /// Runs on first use of SitePages, which is the Reset call in the JobRun constructor, so
        /// the mirror variable is set before any job configuration is built.
        /// </summary>
        static SitePages()
        {
            var port = 0;
            // Up to 50 random ports in the range 20000 to 59999 (the upper bound of Next is
            // exclusive). A start that fails with HttpListenerException clears the prefix and
            // tries another port.
            for (var i = 0; i < 50; i++)
            {
                port = Random.Shared.Next(20000, 60000);
                Listener.Prefixes.Clear();
                Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                try { Listener.Start(); break; } catch (HttpListenerException) { }
            }
            // Process-wide, so every fetch in every later test goes to this listener.
            Environment.SetEnvironmentVariable("XTIME_SITE_MIRROR", $"http://127.0.0.1:{port}/");
            // Serve loops for the life of the test process on a background task.
            Task.Run(Serve);
        }

        public static void Reset()
        {
            lock (Pages) { Pages.Clear(); Requests.Clear(); }
        }

        public static void Add(string key, string html)
        {
            lock (Pages) Pages[key] = System.Text.Encoding.UTF8.GetBytes(html);
        }

        private static async Task Serve()
        {
            while (true)
            {
                var context = await Listener.GetContextAsync();
                // Drops the leading slash and percent-decodes, so a request for
                // "/host/path?page=1" looks up "host/path?page=1". A percent-encoded Chinese query
                // therefore matches a key added in plain text.
                var key = Uri.UnescapeDataString(context.Request.RawUrl!.TrimStart('/'));
                byte[]? body;
                // The request is logged even when no page matches, which lets a test assert that
                // nothing at all was fetched.
                lock (Pages) { Requests.Add(key); Pages.TryGetValue(key, out body); }
                // An unknown key answers 404 with an empty body, and a known key answers 200 with
                // the stored bytes.
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null) await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        }
    }

    /// <summary>
    /// One job set up through the registration Program uses, with its own SQLite file and
    /// file server folder, run once through the Quartz scheduler.
    /// </summary>
    public sealed class JobRun : IDisposable
    {
        /// <summary>
        /// Used as the single Tenants entry, as the tenant made current, and as TenantId in the
        /// tests' job parameters, so all three agree.
        /// </summary>
        public static readonly Guid TenantId = Guid.Parse("3a1f2b4c-5d6e-4f70-8192-a3b4c5d6e7f8");
        /// <summary>
        /// A new folder per run keeps each test's database and downloaded files apart.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "xtime-" + Guid.NewGuid());
        private static readonly ILoggerFactory Logs = new LoggerFactory();
        private readonly string _jobName;
        private readonly IDisposable _tenantScope;
        public ServiceProvider Services { get; }
        public string FilePath => Path.Combine(_folder, "files");

        public JobRun(string jobName, object jobParam)
        {
            SitePages.Reset();
            Directory.CreateDirectory(_folder);
            _jobName = jobName;
            // Pooling=false stops pooled connections from holding the database file open, so
            // Dispose can delete the folder. The cron's year lies far ahead so the trigger never
            // fires by itself and the job runs only through TriggerJob. A string jobParam is used
            // as raw JSON, and any other object is serialized.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:Default"] = $"Data Source={Path.Combine(_folder, "xtime.db")};Pooling=false",
                ["Tenants:0:Id"] = TenantId.ToString(),
                ["Tenants:0:Name"] = "sample",
                ["FileServer:Path"] = FilePath,
                ["FileServer:Url"] = "http://files.test/",
                ["Jobs:0:Name"] = jobName,
                ["Jobs:0:Cron"] = "0 0 0 1 1 ? 2099",
                ["Jobs:0:JobParam"] = jobParam as string ?? JsonConvert.SerializeObject(jobParam)
            }).Build();
            // Quartz keeps the first logger factory it is given, so every run shares one.
            var services = new ServiceCollection().AddSingleton<ILoggerFactory>(Logs).AddLogging();
            StoreTasksModule.ConfigureServices(services, configuration);
            Services = services.BuildServiceProvider();
            StoreTasksModule.CreateSchema(Services);
            // Change returns a scope that keeps this tenant current until Dispose disposes the
            // scope.
            _tenantScope = Services.GetRequiredService<ICurrentTenant>().Change(TenantId);
        }

        /// <summary>
        /// Each call creates a new context that the caller must dispose.
        /// </summary>
        public XTimeDbContext Db() => Services.GetRequiredService<IDbContextFactory<XTimeDbContext>>().CreateDbContext();

        public void Seed(params object[] entities)
        {
            using var db = Db();
            db.AddRange(entities);
            // Blocks on the async save because Seed is synchronous.
            db.SaveChangesAsync().GetAwaiter().GetResult();
        }

        public async Task RunAsync()
        {
            var scheduler = await Services.GetRequiredService<ISchedulerFactory>().GetScheduler();
            var listener = new DoneListener();
            // Added before Start and TriggerJob so that the job's completion cannot be missed.
            scheduler.ListenerManager.AddJobListener(listener);
            await scheduler.Start();
            await scheduler.TriggerJob(new JobKey(_jobName));
            // Throws TimeoutException if the job has not finished within 60 seconds.
            // JobWasExecuted is also called when the job throws, so a failing job ends the wait
            // too.
            await listener.Done.Task.WaitAsync(TimeSpan.FromSeconds(60));
            // The true argument waits for running jobs before returning.
            await scheduler.Shutdown(true);
        }

        public void Dispose()
        {
            // Disposed in the reverse order of setup: tenant scope, then container, then folder.
            _tenantScope.Dispose();
            Services.Dispose();
            // An IOException, for example from a file still in use, leaves the folder behind
            // instead of failing the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private sealed class DoneListener : IJobListener
        {
            /// <summary>
            /// Continuations run asynchronously so the awaiting test does not resume on Quartz's
            /// thread inside the listener call.
            /// </summary>
            public TaskCompletionSource Done { get; } = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            public string Name => "done";
            public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;
            public Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default) => Task.CompletedTask;

            public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = default)
            {
                Done.TrySetResult();
                return Task.CompletedTask;
            }
        }
    }
}
