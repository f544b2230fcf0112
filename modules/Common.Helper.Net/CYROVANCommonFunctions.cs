/*
 * Fetches remote resources synchronously over one shared HttpClient. It returns null bytes or an
 * empty string instead of throwing.
 */
namespace QuaviNia.XTime.Common.Helper.Net
{
    /// <summary>
    /// 采集请求。设置环境变量 XTIME_SITE_MIRROR 时，https://host/path?q 改为请求 {mirror}host/path?q
    /// </summary>
    public static class CYROVANCommonFunctions
    {
        /// <summary>
        /// Shared by every call; a request that runs longer than 30 seconds fails and ends in the
        /// null result.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// 页面内容，失败时为空字符串
        /// </summary>
        public static string GetRequest(string url)
        {
            var bytes = GetBytes(url);
            // Bodies are always decoded as UTF-8, whatever charset the page declares. An empty
            // page and a failed request both give an empty string.
            return bytes == null ? string.Empty : System.Text.Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// 文件内容，失败时为null
        /// </summary>
        public static byte[] GetBytes(string url)
        {
            try
            {
                var uri = new Uri(url);
                var mirror = Environment.GetEnvironmentVariable("XTIME_SITE_MIRROR");
                if (!string.IsNullOrEmpty(mirror))
                {
                    // Scheme, port and fragment of the original address are dropped. Example: host
                    // h with path /a?b=1 becomes mirror + "h/a?b=1", so the mirror value must end
                    // where a host name can follow.
                    uri = new Uri(mirror + uri.Host + uri.PathAndQuery);
                }
                // Blocks the calling thread until the download ends. Non-success status codes,
                // malformed URLs and timeouts all land in the catch.
                return Client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            }
            catch
            {
                return null;
            }
        }
    }
}
