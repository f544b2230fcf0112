using System;
using System.ComponentModel.DataAnnotations;

namespace QuaviNia.XTime.Store.Tasks.Dtos
{
    /// <summary>
    /// 门店文章抓取参数
    /// </summary>
    public class StoreASDArticlesCollectJobArgs
    {
        /// <summary>
        /// 租户ID
        /// </summary>
        public Guid? TenantId { get; set; }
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
        /// 文章编号前缀
        /// </summary>
        public string ArticleCodePre { get; set; }
        /// <summary>
        /// 文章渠道ID
        /// </summary>
        public Guid ArticleChannelId { get; set; }
        /// <summary>
        /// 从业人员编号前缀
        /// </summary>
        public string PersonageCodePre { get; set; }
        /// <summary>
        /// 从业人员渠道ID
        /// </summary>
        public Guid PersonageChannelId { get; set; }
        /// <summary>
        /// 应用客户端ID
        /// </summary>
        public Guid ApplicationClientId { get; set; }
    }
}
