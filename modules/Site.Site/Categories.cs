/*
 * Defines the channel and channel-category entities of the site module, both scoped to a tenant.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Site.Site
{
    /// <summary>
    /// 栏目分类
    /// </summary>
    public class Categories : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid ChannelId { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Null means the category has no parent category.
        /// </summary>
        public Guid? ParentId { get; set; }
    }

    /// <summary>
    /// 栏目，所属站点
    /// </summary>
    public class Channels : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        /// <summary>
        /// The only data a channel carries here; ArticlesManager reads it to set an article's site.
        /// </summary>
        public Guid SiteId { get; set; }
    }
}
