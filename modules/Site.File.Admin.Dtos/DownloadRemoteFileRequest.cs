/*
 * Request and response shapes for copying a remote file onto the file server.
 */
namespace QuaviNia.XTime.Site.File.Admin.Dtos
{
    public class DownloadRemoteFileRequest
    {
        /// <summary>
        /// 应用客户端Id
        /// </summary>
        public Guid ApplicationClientId { get; set; }

        /// <summary>
        /// 远程文件地址
        /// </summary>
        public string RemoteFileUrl { get; set; }

        /// <summary>
        /// 保存文件名（含路径）
        /// </summary>
        public string FileName { get; set; }
    }

    /// <summary>
    /// Describes a stored file: the server address and the saved file name.
    /// </summary>
    public class UploadFileResponse
    {
        public string FileServerUrl { get; set; }

        public string FileName { get; set; }
    }
}
