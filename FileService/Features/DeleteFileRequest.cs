/*
 * Carries the blob path of the file to delete.
 */
namespace FileService.Features;

public record DeleteFileRequest(string Path);
