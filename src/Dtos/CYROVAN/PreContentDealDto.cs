/*
 * Carries a PreContents and a PreContentInfos together in one object, each set separately.
 */
using QuaviNia.XTime.Common;
using QuaviNia.XTime.Spider.Spider;


namespace QuaviNia.XTime.Store.Tasks.Dtos.CYROVAN
{
    public class PreContentDealDto
    {
        public PreContents PreContent { get; set; }
        public PreContentInfos PreContentInfo { get; set; }
    }
}
