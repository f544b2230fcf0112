/*
 * Attribute allowed only on classes, carrying a free-text Description string.
 */
namespace QuaviNia.XTime.Common.ComponentModel
{
    /// <summary>
    /// 备注：类的中文说明
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RemarkAttribute : Attribute
    {
        public string Description { get; set; }
    }
}
