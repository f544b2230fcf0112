/*
 * Input for storing one crawled page. PreContentsAdminAppService puts Content into a separate
 * PreContentInfos row and every other field onto PreContents.
 */
using QuaviNia.XTime.Spider.Enum;

namespace QuaviNia.XTime.Spider.Spider.Admin.Dtos
{
    /// <summary>
    /// 新增预抓取数据
    /// </summary>
    public class PreContentsCreateRequestDto
    {
        public string Title { get; set; }

        public string Code { get; set; }

        public string Url { get; set; }

        /// <summary>
        /// 页面内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Nullable and passed through unchanged on insert.
        /// </summary>
        public Guid? CorrespondingID { get; set; }

        public string CorrespondingTitle { get; set; }

        /// <summary>
        /// Both statuses are stored exactly as given.
        /// </summary>
        public PreContentStatus Status { get; set; }

        public DealStatus DealStatus { get; set; }

        public Guid SourceSiteId { get; set; }

        public Guid ChannelId { get; set; }
    }
}
