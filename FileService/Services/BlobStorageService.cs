/*
 * Wraps Azure Blob Storage for one fixed container and reads the connection string from the
 * environment on every call. Upload creates the container if it is missing, overwrites any blob
 * with the same name and returns the blob's absolute URL. Delete removes the blob together with
 * its snapshots and reports whether one existed.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.AspNetCore.Http;

namespace FileService.Services;

public class BlobStorageService
{
    public async Task<string?> UploadFileAsync(IFormFile file, string path, CancellationToken cancellationToken)
    {
        var connectionString = Environment.GetEnvironmentVariable("AZURE_STORAGE_CONNECTION_STRING");
        const string containerName = "test-container";
        
        var blobClient = new BlobClient(connectionString, containerName, path);
        await new BlobContainerClient(connectionString, containerName).CreateIfNotExistsAsync(cancellationToken: cancellationToken);
        
        await using var stream = file.OpenReadStream();
        
        // Passing true overwrites an existing blob instead of failing.
        await blobClient.UploadAsync(stream, true, cancellationToken);
        
        return blobClient.Uri.AbsoluteUri;
    }
    
    public async Task<bool> DeleteFileAsync(string path, CancellationToken cancellationToken)
    {
        var connectionString = Environment.GetEnvironmentVariable("AZURE_STORAGE_CONNECTION_STRING");
        const string containerName = "test-container";
        
        var blobClient = new BlobClient(connectionString, containerName, path);
        
        // Returns false rather than throwing when the blob is absent.
        return await blobClient.DeleteIfExistsAsync(DeleteSnapshotsOption.IncludeSnapshots, cancellationToken: cancellationToken);
    }
}
