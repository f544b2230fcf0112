/*
 * Defines the CMS article model: the article header, its body text and its tags, each scoped to a
 * tenant and keyed by Guid, with repository interfaces for the first two. Body and tag rows point
 * back to the header only through ArticleId. Tags also repeat the site and channel ids that were
 * given when they were inserted.
 */
using QuaviNia.XTime.CMS.Enum.Article;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.CMS.Article
{
    /// <summary>
    /// 文章
    /// </summary>
    public class Articles : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }
        /// <summary>
        /// Copied from the channel by ArticlesManager rather than supplied by the caller.
        /// </summary>
        public Guid SiteId { get; set; }
        public Guid ChannelId { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Author { get; set; }
        public string Source { get; set; }
        public string Link { get; set; }
        public string Thumb { get; set; }
        public string Image { get; set; }
        public string SEOTitle { get; set; }
        public string SEOKeywords { get; set; }
        public string SEODescription { get; set; }
        public string Synopsis { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Stored counter values set at creation; nothing here ties them to real view, favorite or
        /// share counts.
        /// </summary>
        public int VirtualViewCount { get; set; }
        public int VirtualFavoriteCount { get; set; }
        public int VirtualShareCount { get; set; }
        public ArticleStatus Status { get; set; }
        public bool IsTop { get; set; }
        public bool IsHot { get; set; }
        /// <summary>
        /// Null means no publish time has been set.
        /// </summary>
        public DateTime? PublishTime { get; set; }
        public int Sort { get; set; }
    }

    /// <summary>
    /// 文章正文
    /// </summary>
    public class ArticleInfos : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }
        public Guid ArticleId { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// 文章标签
    /// </summary>
    public class ArticleTags : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }
        public Guid SiteId { get; set; }
        public Guid ChannelId { get; set; }
        public Guid ArticleId { get; set; }
        public string TagName { get; set; }
    }

    /// <summary>
    /// Adds no members; it lets the article repository be requested through its own interface type.
    /// </summary>
    public interface IArticlesRepository : IRepository<Articles, Guid>
    {
    }

    public interface IArticleInfosRepository : IRepository<ArticleInfos, Guid>
    {
    }
}
