using System;

namespace QuaviNia.XTime.Store.Tasks.CYROVAN.Dtos
{
    /// <summary>
    /// 建材安装预抓取数据转换
    /// 入参
    /// </summary>
    public class PreContentDealJobArgs
    {
        /// <summary>
        /// 租户Id
        /// </summary>
        public Guid? TenantId { get; set; }

        /// <summary>
        /// 采集至栏目
        /// </summary>
        public Guid ChannelId { get; set; }

        /// <summary>
        /// 参考显示栏目
        /// </summary>
        public Guid ShowChannelId { get; set; }

        /// <summary>
        /// 应用客户端Id
        /// </summary>
        public Guid ApplicationClientId { get; set; }
    }
}
