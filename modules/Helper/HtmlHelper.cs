namespace QuaviNia.XTime.Helper
{
    /// <summary>
    /// Html处理（采集任务只创建实例，未调用成员）
    /// </summary>
    public class HtmlHelper
    {
    }
}
