/*
 * Rejects a delete request whose Path is null, empty or only whitespace.
 */
using FluentValidation;

namespace FileService.Features;

public class DeleteFileRequestValidator : AbstractValidator<DeleteFileRequest>
{
    public DeleteFileRequestValidator()
    {
        RuleFor(request => request.Path).NotEmpty().WithMessage("A file path is required.");
    }
}
