/*
 * Builds the service container that both the host and the tests use. Each entry of the Jobs
 * configuration section binds to a JobSetting, and its class is found by name in this assembly.
 * That class is registered, then given a Quartz job and a cron trigger that carries JobParam as
 * job data. Repositories, managers and app services are registered by class-name suffix.
 * CreateSchema creates the SQLite database from XTimeDbContext.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using QuaviNia.XTime.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Store.Tasks
{
    /// <summary>
    /// 计划任务：Jobs 配置的一项
    /// </summary>
    public class JobSetting
    {
        /// <summary>
        /// 任务类名
        /// </summary>
        public string Name { get; set; }

        public string Cron { get; set; }

        /// <summary>
        /// 任务入参 Json
        /// </summary>
        public string JobParam { get; set; }

        /// <summary>
        /// Computed again on every read by scanning the assembly. It matches the simple class name
        /// only, and the first IJob type with that name wins. An unknown name throws, so a bad Jobs
        /// entry fails during ConfigureServices.
        /// </summary>
        public Type JobType => typeof(StoreTasksModule).Assembly.GetTypes()
            .FirstOrDefault(x => typeof(IJob).IsAssignableFrom(x) && x.Name == Name)
            ?? throw new InvalidOperationException($"任务类不存在：{Name}");
    }

    /// <summary>
    /// 服务注册，启动和测试共用
    /// </summary>
    public static class StoreTasksModule
    {
        public static List<JobSetting> GetJobs(IConfiguration configuration)
        {
            // A missing or empty Jobs section gives an empty list, so nothing is scheduled and the
            // host idles.
            return configuration.GetSection("Jobs").Get<List<JobSetting>>() ?? new List<JobSetting>();
        }

        public static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton(configuration);
            services.AddSingleton<ICurrentTenant, CurrentTenant>();
            services.AddSingleton<ITenantStore, ConfigurationTenantStore>();
            services.AddSingleton<UnitOfWorkManager>();
            // A factory rather than a scoped context lets every consumer, CreateSchema included,
            // create and dispose its own context.
            services.AddDbContextFactory<XTimeDbContext>(o => o.UseSqlite(configuration.GetConnectionString("Default")));
            services.AddTransient(typeof(IRepository<,>), typeof(XTimeRepository<,>));
            // 仓储、领域服务和应用服务按类名约定注册
            var suffixes = new[] { "Repository", "Manager", "AppService" };
            // Takes concrete, non-generic classes under the root namespace whose names end in one
            // of the suffixes. Each is registered transient as itself and as each non-generic
            // interface it implements, so IStoresRepository resolves to its implementation without
            // a manual line.
            foreach (var type in typeof(StoreTasksModule).Assembly.GetTypes().Where(x => x.IsClass && !x.IsAbstract && !x.IsGenericType
                         && x.Namespace?.StartsWith("QuaviNia.XTime") == true && suffixes.Any(s => x.Name.EndsWith(s))))
            {
                services.AddTransient(type);
                foreach (var serviceType in type.GetInterfaces().Where(x => !x.IsGenericType))
                {
                    services.AddTransient(serviceType, type);
                }
            }

            var jobs = GetJobs(configuration);
            foreach (var job in jobs)
            {
                services.AddTransient(job.JobType);
            }

            services.AddQuartz(q =>
            {
                foreach (var job in jobs)
                {
                    var jobKey = new JobKey(job.Name);
                    // A null JobParam is stored as an empty string, so the JobParam key is always
                    // present in the job data.
                    q.AddJob(job.JobType, jobKey, j => j.UsingJobData("JobParam", job.JobParam ?? string.Empty));
                    // The Cron string uses Quartz syntax, and an invalid expression throws when
                    // the trigger is built.
                    q.AddTrigger(t => t.ForJob(jobKey).WithCronSchedule(job.Cron));
                }
            });
            // On shutdown the hosted service waits for running jobs to finish instead of
            // interrupting them.
            services.AddQuartzHostedService(o => o.WaitForJobsToComplete = true);
        }

        /// <summary>
        /// 建库
        /// </summary>
        public static void CreateSchema(IServiceProvider serviceProvider)
        {
            using var dbContext = serviceProvider.GetRequiredService<IDbContextFactory<XTimeDbContext>>().CreateDbContext();
            // EnsureCreated creates tables from the model only when the database does not exist
            // yet. An existing database is left as it is, without migration.
            dbContext.Database.EnsureCreated();
        }
    }
}
