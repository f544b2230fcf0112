using System;
using System.ComponentModel.DataAnnotations;
using QuaviNia.XTime.Common;
using QuaviNia.XTime.Spider.Spider;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Store.Tasks.News.Dtos
{
    /// <summary>
    /// 央视网-新闻文章处理参数
    /// </summary>
    public class PreContentYangShiWangDealJobArgs
    {
        /// <summary>
        /// 租户ID
        /// </summary>
        public Guid? TenantId { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public Guid ChannelId { get; set; }
    }
}
