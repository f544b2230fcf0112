namespace QuaviNia.XTime.CMS.Enum.Article
{
    /// <summary>
    /// 文章状态
    /// </summary>
    public enum ArticleStatus
    {
        Publish = 1
    }
}
