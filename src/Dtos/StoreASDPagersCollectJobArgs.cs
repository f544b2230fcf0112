using System;
using System.ComponentModel.DataAnnotations;

namespace QuaviNia.XTime.Store.Tasks.Dtos
{
    /// <summary>
    /// 门店刊物抓取参数
    /// </summary>
    public class StoreASDPagersCollectJobArgs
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
        /// OSS链接前缀
        /// </summary>
        public string OSSUrlPre { get; set; }
        /// <summary>
        /// 刊物编号前缀
        /// </summary>
        public string PaperCodePre { get; set; }
        /// <summary>
        /// 刊物渠道ID
        /// </summary>
        public Guid PaperChannelId { get; set; }
        /// <summary>
        /// 刊物分类编号前缀
        /// </summary>
        public string PaperCategoryCodePre { get; set; } 
        /// <summary>
        /// 从业人员渠道ID
        /// </summary>
        public Guid PersonageChannelId { get; set; }
        /// <summary>
        /// 从业人员编号前缀
        /// </summary>
        public string PersonageCodePre { get; set; }
    }
}
