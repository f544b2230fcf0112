/*
 * Defines the tenant-scoped speciality entity of a channel, plus repository interfaces for it and
 * for the site-module Categories entity.
 */
using QuaviNia.XTime.Site.Site;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Store.Site
{
    /// <summary>
    /// 特长
    /// </summary>
    public class Specialities : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid ChannelId { get; set; }

        public string Title { get; set; }
    }

    public interface ISpecialitiesRepository : IRepository<Specialities, Guid>
    {
    }

    /// <summary>
    /// Its entity lives in QuaviNia.XTime.Site.Site, brought in by the using directive above.
    /// </summary>
    public interface ICategoriesRepository : IRepository<Categories, Guid>
    {
    }
}
