/*
 * Builds new CMS article entities in memory and never saves them. An article takes its SiteId from
 * the channel it is placed in, so the channel must exist before an article can be built, and the
 * channel repository is used only for that lookup. Body rows are built with no lookup at all.
 * Callers must insert the returned objects through a repository themselves.
 */
using QuaviNia.XTime.CMS.Enum.Article;
using QuaviNia.XTime.Site.Site;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.CMS.Article.Manager
{
    /// <summary>
    /// 文章领域服务
    /// </summary>
    public class ArticlesManager(IRepository<Channels, Guid> channelsRepository)
    {
        /// <summary>
        /// 创建文章，站点取自栏目
        /// </summary>
        public async Task<Articles> CreateAsync(Guid channelId, string title, string subTitle, string author,
            string source, string link, string thumb, string image, string seoTitle, string seoKeywords,
            string seoDescription, string synopsis, string code, int virtualViewCount, int virtualFavoriteCount,
            int virtualShareCount, ArticleStatus status, bool isTop, bool isHot, DateTime? publishTime, int sort = 0)
        {
            // A missing channel stops creation with InvalidOperationException, so an article is
            // never returned without the site of a real channel.
            var channel = await channelsRepository.FirstOrDefaultAsync(x => x.Id == channelId)
                ?? throw new InvalidOperationException($"栏目不存在：{channelId}");
            // TenantId is left unset and every other value is copied unchanged; nothing is
            // validated, trimmed or defaulted here apart from sort.
            return new Articles
            {
                SiteId = channel.SiteId,
                ChannelId = channelId,
                Title = title,
                SubTitle = subTitle,
                Author = author,
                Source = source,
                Link = link,
                Thumb = thumb,
                Image = image,
                SEOTitle = seoTitle,
                SEOKeywords = seoKeywords,
                SEODescription = seoDescription,
                Synopsis = synopsis,
                Code = code,
                VirtualViewCount = virtualViewCount,
                VirtualFavoriteCount = virtualFavoriteCount,
                VirtualShareCount = virtualShareCount,
                Status = status,
                IsTop = isTop,
                IsHot = isHot,
                PublishTime = publishTime,
                Sort = sort
            };
        }
    }

    /// <summary>
    /// 文章正文领域服务
    /// </summary>
    public class ArticleInfosManager
    {
        /// <summary>
        /// Synchronous work wrapped in a completed task; articleId is not checked against existing
        /// articles.
        /// </summary>
        public Task<ArticleInfos> CreateAsync(Guid articleId, string content)
        {
            return Task.FromResult(new ArticleInfos { ArticleId = articleId, Content = content });
        }
    }
}
