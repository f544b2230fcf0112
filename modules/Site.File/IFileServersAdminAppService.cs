using QuaviNia.XTime.Site.File.Admin.Dtos;

namespace QuaviNia.XTime.Site.File
{
    /// <summary>
    /// 文件服务器
    /// </summary>
    public interface IFileServersAdminAppService
    {
        /// <summary>
        /// 下载远程文件到文件服务器，未取到文件时为null
        /// </summary>
        Task<UploadFileResponse> DownloadRemoteFile(DownloadRemoteFileRequest request);
    }
}
