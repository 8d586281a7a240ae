/*
 * Rejects an upload with no file, a zero-length file or a blank Path; Cascade Stop skips the
 * length check when the file is null.
 */
using FluentValidation;

namespace FileService.Features;

public class UploadFileRequestValidator : AbstractValidator<UploadFileRequest>
{
    public UploadFileRequestValidator()
    {
        RuleFor(request => request.File).Cascade(CascadeMode.Stop)
            .NotNull().WithMessage("A file is required.")
            .Must(file => file!.Length > 0).WithMessage("The file is empty.");
        RuleFor(request => request.Path).NotEmpty().WithMessage("A workspace id is required.");
    }
}
