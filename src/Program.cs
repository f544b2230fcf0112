/*
 * Runs the store scheduled tasks as a generic host. It registers services through
 * StoreTasksModule, builds the host, creates the database schema, logs each configured job with
 * its Remark description and cron, then blocks in RunAsync until shutdown.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Common.ComponentModel;
using QuaviNia.XTime.Store.Tasks;

// Setting the content root to the executable's folder makes configuration load from there whatever
// the working directory is.
var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory
});
StoreTasksModule.ConfigureServices(builder.Services, builder.Configuration);

using var host = builder.Build();
StoreTasksModule.CreateSchema(host.Services);
var logger = host.Services.GetRequiredService<ILogger<Program>>();
foreach (var job in StoreTasksModule.GetJobs(builder.Configuration))
{
    logger.LogInformation("已计划 {Name}：{Description}，Cron：{Cron}", job.Name,
        job.JobType.GetCustomAttribute<RemarkAttribute>()?.Description, job.Cron);
}

await host.RunAsync();
