/*
 * Uploads the file under a name that joins the path and the file name, and returns the blob URL in
 * a successful result.
 */
using FileService.Services;
using QuareVo.Shared.ApiResults;

namespace FileService.Features;

public class UploadFileHandler
{
    public async Task<ApiResult<string?>> Handle(UploadFileRequest request,
        CancellationToken cancellationToken)
    {
        var blobStorageService = new BlobStorageService();
        
        // For path ws1 and file a.png the blob name is ws1/a.png.
        var url = await blobStorageService
            .UploadFileAsync(request.File, $"{request.Path}/{request.File.FileName}", cancellationToken);
        
        return new ApiResult<string?>(true, 200, "", "", url, []);
    }
}
