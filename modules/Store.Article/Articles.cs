/*
 * Defines the link between a store and a CMS article, carrying its sort position and highlight
 * flags, with a repository interface.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Store.Article
{
    /// <summary>
    /// 机构文章：机构与CMS文章的关联
    /// </summary>
    public class Articles : Entity<Guid>, IMultiTenant
    {
        /// <summary>
        /// Lets the ORM create instances when loading rows; code outside subclasses has to use the
        /// full constructor.
        /// </summary>
        protected Articles()
        {
        }

        /// <summary>
        /// Sets every field except Id.
        /// </summary>
        public Articles(Guid? tenantId, Guid storeId, Guid articleId, bool isTop, bool isHot, int sort)
        {
            TenantId = tenantId;
            StoreId = storeId;
            ArticleId = articleId;
            IsTop = isTop;
            IsHot = isHot;
            Sort = sort;
        }

        public Guid? TenantId { get; set; }
        public Guid StoreId { get; set; }
        public Guid ArticleId { get; set; }
        public bool IsTop { get; set; }
        public bool IsHot { get; set; }
        public int Sort { get; set; }
    }

    public interface IStoreArticlesRepository : IRepository<Articles, Guid>
    {
    }
}
