using System;
using System.ComponentModel.DataAnnotations;
using QuaviNia.XTime.Common;
using QuaviNia.XTime.Spider.Spider;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Store.Tasks.CYROVAN.Dtos
{
    /// <summary>
    /// 门店抓取参数
    /// </summary>
    public class StoreCollectJobArgs
    {
        /// <summary>
        /// 租户ID
        /// </summary>
        public Guid? TenantId { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public Guid ChannelId { get; set; }
        /// <summary>
        /// 抓取数量
        /// </summary>
        [Range(1, 100)]
        public int TaskCount { get; set; }
        /// <summary>
        /// 编号前缀
        /// </summary>
        public string CodePre { get; set; }
        /// <summary>
        /// 应用客户端ID
        /// </summary>
        public Guid ApplicationClientId { get; set; }

        /// <summary>
        /// 开始页码
        /// </summary>

        public int StartPageIndex {  get; set; }   

        /// <summary>
        /// 结束页码
        /// </summary>

        public int EndPageIndex { get; set; }
    }
}
