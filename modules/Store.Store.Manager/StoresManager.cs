namespace QuaviNia.XTime.Store.Store.Manager
{
    /// <summary>
    /// 机构领域服务（采集任务注入，未调用成员）
    /// </summary>
    public class StoresManager
    {
    }

    /// <summary>
    /// 机构分类领域服务（采集任务注入，未调用成员）
    /// </summary>
    public class StoreCategoriesManager
    {
    }
}
