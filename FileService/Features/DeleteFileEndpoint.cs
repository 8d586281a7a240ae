/*
 * Maps a DELETE route that validates the path from the URL. If validation fails it returns a bad
 * request with every message joined by commas. Otherwise it passes the request to the delete
 * handler and returns the handler's result as the response.
 */
using FileService.Extensions;
using FluentValidation;
using QuareVo.Shared.Results;

namespace FileService.Features;

public static class DeleteFileEndpoint
{
    public static void Register(IEndpointRouteBuilder app)
    {
        // The catch-all segment keeps slashes, so files/ws1/a.png binds path as ws1/a.png.
        app.MapDelete("files/{*path}", async (string path, DeleteFileHandler handler,
            DeleteFileRequestValidator validator, CancellationToken cancellationToken) =>
        {
            var validationResult = await validator.ValidateAsync(new DeleteFileRequest(path), cancellationToken);
            
            if (!validationResult.IsValid)
            {
                return Result.BadRequest(string.Join(", ", validationResult.Errors.Select(error => error.ErrorMessage)))
                    .ToInvalidHttpResult();
            }

            var result = await handler.Handle(new DeleteFileRequest(path), cancellationToken);
            return result.ToHttpResult();
        });
    }
}
