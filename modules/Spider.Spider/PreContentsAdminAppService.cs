/*
 * Stores a crawled page as two rows: the header first, then its body text keyed to the header's
 * Id.
 */
using QuaviNia.XTime.Spider.Spider.Admin.Dtos;

namespace QuaviNia.XTime.Spider.Spider
{
    public interface IPreContentsAdminAppService
    {
        Task<PreContents> InsertAsync(PreContentsCreateRequestDto input);
    }

    /// <summary>
    /// 预抓取数据管理
    /// </summary>
    public class PreContentsAdminAppService(
        IPreContentsRepository preContentsRepository,
        IPreContentInfosRepository preContentInfosRepository) : IPreContentsAdminAppService
    {
        /// <summary>
        /// 新增预抓取数据，页面内容存入 PreContentInfos
        /// </summary>
        public async Task<PreContents> InsertAsync(PreContentsCreateRequestDto input)
        {
            // Saved immediately and awaited so the returned entity's Id is available for the body
            // row below. TenantId is left unset.
            var preContent = await preContentsRepository.InsertAsync(new PreContents
            {
                Title = input.Title,
                Code = input.Code,
                Url = input.Url,
                CorrespondingID = input.CorrespondingID,
                CorrespondingTitle = input.CorrespondingTitle,
                Status = input.Status,
                DealStatus = input.DealStatus,
                SourceSiteId = input.SourceSiteId,
                ChannelId = input.ChannelId
            }, true);
            // Must run after the header insert, since PreContentId comes from the entity it
            // returned.
            await preContentInfosRepository.InsertAsync(new PreContentInfos { PreContentId = preContent.Id, Content = input.Content }, true);
            // Returns the header only; the body row is not part of the result.
            return preContent;
        }
    }
}
