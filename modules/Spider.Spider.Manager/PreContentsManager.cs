/*
 * Rewrites the descriptive and status fields of an existing crawled page in place.
 */
using QuaviNia.XTime.Spider.Enum;

namespace QuaviNia.XTime.Spider.Spider.Manager
{
    /// <summary>
    /// 预抓取数据领域服务
    /// </summary>
    public class PreContentsManager
    {
        /// <summary>
        /// Mutates and returns the same instance without saving it. SourceSiteId, ChannelId and the
        /// page content stay unchanged, so the caller must persist the result.
        /// </summary>
        public Task<PreContents> UpdateAsync(PreContents preContent, string title, string code, string url,
            Guid? correspondingId, string correspondingTitle, PreContentStatus status, DealStatus dealStatus)
        {
            preContent.Title = title;
            preContent.Code = code;
            preContent.Url = url;
            preContent.CorrespondingID = correspondingId;
            preContent.CorrespondingTitle = correspondingTitle;
            preContent.Status = status;
            // Deal status goes through the entity's method while the other fields are assigned
            // directly; both only assign.
            preContent.SetDealStatus(dealStatus);
            return Task.FromResult(preContent);
        }
    }
}
