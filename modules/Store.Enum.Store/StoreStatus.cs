namespace QuaviNia.XTime.Store.Enum.Store
{
    /// <summary>
    /// 机构状态
    /// </summary>
    public enum StoreStatus
    {
        Open = 0,
        Finish = 1,
        Enable = 2
    }

    /// <summary>
    /// 主体认证状态
    /// </summary>
    public enum PrincipalCertStatus
    {
        Doing = 0
    }

    /// <summary>
    /// 主体类型
    /// </summary>
    public enum PrincipalType
    {
        Merchant = 0
    }
}
