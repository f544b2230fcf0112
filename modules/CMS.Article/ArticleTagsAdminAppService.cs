/*
 * Saves tag rows for one article and defines an empty service for categories. InsertAsync filters
 * and trims the incoming names, inserts each one as a separate row carrying the site, channel and
 * article ids from the input, and returns the inserted entities in input order.
 */
using QuaviNia.XTime.CMS.Article.Admin.Dtos;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.CMS.Article
{
    public interface IArticleTagsAdminAppService
    {
        Task<List<ArticleTags>> InsertAsync(ArticleTagsCreateDto input);
    }

    /// <summary>
    /// 文章标签管理
    /// </summary>
    public class ArticleTagsAdminAppService(IRepository<ArticleTags, Guid> articleTagsRepository) : IArticleTagsAdminAppService
    {
        /// <summary>
        /// 每个非空标签名一条
        /// </summary>
        public async Task<List<ArticleTags>> InsertAsync(ArticleTagsCreateDto input)
        {
            var tags = new List<ArticleTags>();
            // Null, empty and whitespace-only names are skipped, but TagNames itself must not be
            // null. Example: [" news ", "", null, "news"] gives two rows, both named "news",
            // because duplicates are not merged.
            foreach (var tagName in input.TagNames.Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                // The second argument true asks the repository to save each row as soon as it is
                // inserted.
                tags.Add(await articleTagsRepository.InsertAsync(new ArticleTags
                {
                    SiteId = input.SiteId,
                    ChannelId = input.ChannelId,
                    ArticleId = input.ArticleId,
                    TagName = tagName.Trim()
                }, true));
            }
            return tags;
        }
    }

    public interface IArticleCategoriesAdminAppService
    {
    }

    /// <summary>
    /// 文章分类管理（采集任务注入，未调用成员）
    /// </summary>
    public class ArticleCategoriesAdminAppService : IArticleCategoriesAdminAppService
    {
    }
}
