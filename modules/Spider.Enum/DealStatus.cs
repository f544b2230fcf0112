/*
 * Two enums give processing and pre-fetch states; aliased names share a value, so they compare
 * equal and store the same number.
 */
namespace QuaviNia.XTime.Spider.Enum
{
    /// <summary>
    /// 处理状态：采集写入未处理/UnDeal，处理任务读取 WaitDeal/UnDeal，三者同值
    /// </summary>
    public enum DealStatus
    {
        未处理 = 0,
        UnDeal = 未处理,
        WaitDeal = 未处理,
        Dealed = 1,
        DealSuccessful = Dealed
    }

    /// <summary>
    /// 预抓取状态，Confirmed 由编辑确认
    /// </summary>
    public enum PreContentStatus
    {
        新增 = 0,
        更新 = 1,
        Confirmed = 2
    }
}
