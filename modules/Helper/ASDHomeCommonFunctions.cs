/*
 * Passes the URL straight to CYROVANCommonFunctions.GetRequest, so it returns an empty string on
 * any failure and honours the same mirror variable.
 */
using QuaviNia.XTime.Common.Helper.Net;

namespace QuaviNia.XTime.Helper
{
    /// <summary>
    /// ASD-HOME请求
    /// </summary>
    public static class ASDHomeCommonFunctions
    {
        public static string AHGetRequest(string url)
        {
            return CYROVANCommonFunctions.GetRequest(url);
        }
    }
}
