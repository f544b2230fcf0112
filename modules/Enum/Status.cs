namespace QuaviNia.XTime.Enum
{
    /// <summary>
    /// 启用状态
    /// </summary>
    public enum Status
    {
        Enable = 1
    }
}
