/*
 * Carries the input for adding tags to one article; each non-blank entry in TagNames becomes its
 * own tag row, and all rows share the three ids.
 */
namespace QuaviNia.XTime.CMS.Article.Admin.Dtos
{
    /// <summary>
    /// 新增文章标签
    /// </summary>
    public class ArticleTagsCreateDto
    {
        public Guid SiteId { get; set; }
        public Guid ChannelId { get; set; }
        public Guid ArticleId { get; set; }
        public List<string> TagNames { get; set; }
    }
}
