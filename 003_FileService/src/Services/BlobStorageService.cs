using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.AspNetCore.Http;

namespace FileService.Services;

public class BlobStorageService
{
    public async Task<string?> UploadFileAsync(IFormFile file, string path, CancellationToken cancellationToken)
    {
        const string connectionString = "<azure-storage-connection-string>";
        const string containerName = "Test-Container";
        
        var blobName = $"{path}/{file.Name}";
        var blobClient = new BlobClient(connectionString, containerName, blobName);
        
        await using var stream = file.OpenReadStream();
        
        await blobClient.UploadAsync(stream, true, cancellationToken);
        
        return blobClient.Uri.AbsoluteUri;
    }
    
    public async Task<bool> DeleteFileAsync(string path, CancellationToken cancellationToken)
    {
        const string connectionString = "<azure-storage-connection-string>";
        const string containerName = "Test-Container";
        
        var blobClient = new BlobClient(connectionString, containerName, path);
        
        var success = await blobClient.DeleteIfExistsAsync(DeleteSnapshotsOption.IncludeSnapshots, cancellationToken: cancellationToken);
        
        return success;
    }
}
