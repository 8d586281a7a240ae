/*
 * Deletes one blob by its path and turns the outcome into an API result.
 */
using FileService.Services;
using QuareVo.Shared.ApiResults;

namespace FileService.Features;

public class DeleteFileHandler
{
    public async Task<ApiResult<object?>> Handle(DeleteFileRequest request,
        CancellationToken cancellationToken)
    {
        var blobStorageService = new BlobStorageService();
        var success = await blobStorageService.DeleteFileAsync(request.Path, cancellationToken);
        
        var message = success ? "File deleted successfully" : "Failed to delete file";
        
        // DeleteIfExistsAsync yields false when no blob exists at the path, so that case is
        // reported as 404 with the failure message.
        return new ApiResult<object?>(success, success ? 200 : 404, message, message, null, []);
    }
}
