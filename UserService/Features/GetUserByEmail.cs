/*
 * Serves GET /GetUserByEmail/{email} and answers with the user's id only, not the full record. The
 * endpoint checks the address with GetUserByEmailValidator. The handler queries UserRepository,
 * which tries the cache before the database. The result becomes 400, 200 or 404.
 */
using FluentValidation;
using FluentValidation.Results;
using QuareVo.Shared.ApiResults;
using UserService.Persistence;

namespace UserService.Features;

public record GetUserByEmailRequest(string Email);

public class GetUserByEmailValidator : AbstractValidator<GetUserByEmailRequest>
{
    public GetUserByEmailValidator()
    {
        RuleFor(request => request.Email).NotEmpty().EmailAddress();
    }
}

public class GetUserByEmailHandler(UserRepository repository)
{
    public async Task<ApiResult<int?>> Handle(
        GetUserByEmailRequest request,
        CancellationToken cancellationToken)
    {
        // The repository is called directly, without the retry loop of UserService, so a miss
        // yields 404 after a single lookup.
        var result = await repository.GetUserByEmailAsync(request.Email, cancellationToken);

        if (result is null)
        {
            return new ApiResult<int?>
            {
                IsSuccess = false,
                Message = "The requested user was not found."
            };
        }

        // Only the id is returned; callers that need the other fields can pass it to GetUser.
        return new ApiResult<int?>
        {
            Data = result.Id
        };
    }
}

public class GetUserByEmailEndpoint
{
    public static void Register(IEndpointRouteBuilder app)
    {
        app.MapGet("/GetUserByEmail/{email}", async (
            string email,
            GetUserByEmailValidator validator,
            GetUserByEmailHandler handler,
            CancellationToken cancellationToken) =>
        {
            GetUserByEmailRequest request = new(email);

            var validationResult = await validator.ValidateAsync(request, cancellationToken);

            if (!validationResult.IsValid)
                return Results.BadRequest(new ApiResult<int?>
                {
                    IsSuccess = false,
                    Message = string.Join('\n', validationResult.Errors.Select(e => e.ErrorMessage))
                });

            var result = await handler.Handle(request, cancellationToken);

            if (result.IsSuccess)
                return Results.Ok(result);

            return Results.NotFound(result);
        });
    }
}
