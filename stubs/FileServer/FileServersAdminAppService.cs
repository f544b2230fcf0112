// Stand-in for the platform's file server: a remote file is downloaded and kept under the local
// folder FileServer:Path as FileName; the answer carries FileServer:Url as the server address.
using Microsoft.Extensions.Configuration;
using QuaviNia.XTime.Common.Helper.Net;
using QuaviNia.XTime.Site.File.Admin.Dtos;

namespace QuaviNia.XTime.Site.File
{
    public class FileServersAdminAppService(IConfiguration configuration) : IFileServersAdminAppService
    {
        public async Task<UploadFileResponse> DownloadRemoteFile(DownloadRemoteFileRequest request)
        {
            var bytes = CYROVANCommonFunctions.GetBytes(request.RemoteFileUrl);
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            var path = Path.Join(configuration["FileServer:Path"], request.FileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            await System.IO.File.WriteAllBytesAsync(path, bytes);
            return new UploadFileResponse { FileServerUrl = configuration["FileServer:Url"], FileName = request.FileName };
        }
    }
}
