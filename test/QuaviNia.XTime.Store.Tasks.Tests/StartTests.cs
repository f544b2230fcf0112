/*
 * Checks the shipped job configuration. It loads appsettings.json and has
 * StoreTasksModule.ConfigureServices fill a service collection that already has logging. Every
 * entry from GetJobs must then resolve from the built provider as an IJob, carry a valid Quartz
 * cron expression and have a non-empty parameter.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Xunit;

namespace QuaviNia.XTime.Store.Tasks.Tests
{
    public class StartTests
    {
        [Fact]
        public void Every_shipped_job_entry_is_created_with_its_dependencies()
        {
            var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
            var services = new ServiceCollection().AddLogging();
            StoreTasksModule.ConfigureServices(services, configuration);
            using var provider = services.BuildServiceProvider();

            var jobs = StoreTasksModule.GetJobs(configuration);
            // Names are counted after Distinct, so two entries sharing a name count once and fail
            // the count of six.
            Assert.Equal(6, jobs.Select(x => x.Name).Distinct().Count());
            foreach (var job in jobs)
            {
                Assert.IsAssignableFrom<IJob>(provider.GetRequiredService(job.JobType));
                Assert.True(CronExpression.IsValidExpression(job.Cron));
                Assert.False(string.IsNullOrEmpty(job.JobParam));
            }
        }
    }
}
