/*
 * Maps the upload route. It reads the multipart form and builds a request from the first file and
 * the route's workspace id, then validates it. If validation fails it returns a bad request with
 * the messages joined by commas; otherwise it calls the upload handler and returns that result.
 */
using FileService.Extensions;
using FluentValidation;
using QuareVo.Shared.Results;
using QuareVo.Shared.Constants;
using Microsoft.AspNetCore.Mvc;

namespace FileService.Features;

[IgnoreAntiforgeryToken]
public static class UploadFileEndpoint
{
    public static void Register(IEndpointRouteBuilder app)
    {
        app.MapPost(WorkspaceApiEndpoints.Files.UploadFile, async (string workspaceId, HttpRequest request, UploadFileHandler handler,
                CancellationToken cancellationToken) =>
            {
                var form = await request.ReadFormAsync(cancellationToken: cancellationToken);
                // Only the first form file is used and any others are ignored; with no file, File
                // is null.
                var uploadFileRequest = new UploadFileRequest(form.Files.FirstOrDefault(), workspaceId);
                
                var validationResult = await new UploadFileRequestValidator().ValidateAsync(uploadFileRequest, cancellationToken);
                
                if (!validationResult.IsValid)
                {
                    return Result.BadRequest(string.Join(", ", validationResult.Errors.Select(error => error.ErrorMessage)))
                        .ToInvalidHttpResult();
                }
                
                var result = await handler.Handle(uploadFileRequest, cancellationToken);
                return result.ToHttpResult();
            })
            .DisableAntiforgery();
    }
}
