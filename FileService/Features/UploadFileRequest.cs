/*
 * Holds the uploaded form file, possibly null, and its target path.
 */
using Microsoft.AspNetCore.Http;

namespace FileService.Features;

public record UploadFileRequest(
    IFormFile? File,
    string Path);
