/*
 * Defines the crawled-page header and its separately stored page body, linked one to one through
 * PreContentId, with a repository interface for each. Because Content lives only in
 * PreContentInfos, header rows carry no page text.
 */
using QuaviNia.XTime.Spider.Enum;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Spider.Spider
{
    /// <summary>
    /// 预抓取数据
    /// </summary>
    public class PreContents : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public string Title { get; set; }

        public string Code { get; set; }

        public string Url { get; set; }

        public Guid? CorrespondingID { get; set; }

        public string CorrespondingTitle { get; set; }

        public PreContentStatus Status { get; set; }

        /// <summary>
        /// Has a public setter as well, so SetDealStatus is not the only way to change it.
        /// </summary>
        public DealStatus DealStatus { get; set; }

        public Guid SourceSiteId { get; set; }

        public Guid ChannelId { get; set; }

        /// <summary>
        /// A plain assignment with no transition check; any value may replace any other.
        /// </summary>
        public void SetDealStatus(DealStatus dealStatus)
        {
            DealStatus = dealStatus;
        }
    }

    /// <summary>
    /// 预抓取页面内容
    /// </summary>
    public class PreContentInfos : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid PreContentId { get; set; }

        /// <summary>
        /// Raw page text, as given at insert time.
        /// </summary>
        public string Content { get; set; }
    }

    public interface IPreContentsRepository : IRepository<PreContents, Guid>
    {
    }

    public interface IPreContentInfosRepository : IRepository<PreContentInfos, Guid>
    {
    }
}
