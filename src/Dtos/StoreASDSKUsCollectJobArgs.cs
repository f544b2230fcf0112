using System;
using System.ComponentModel.DataAnnotations;

namespace QuaviNia.XTime.Store.Tasks.Dtos
{
    /// <summary>
    /// 门店商品课程抓取参数
    /// </summary>
    public class StoreASDSKUsCollectJobArgs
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
        /// SKU渠道ID
        /// </summary>
        public Guid SKUChannelId { get; set; }
        /// <summary>
        /// SKU分类编号前缀
        /// </summary>
        public string SKUCategoryCodePre { get; set; } 
        /// <summary>
        /// SKU编号前缀
        /// </summary>
        public string SKUCodePre { get; set; }
        /// <summary>
        /// 应用客户端ID
        /// </summary>
        public Guid ApplicationClientId { get; set; }
    }
}
