/*
 * Serves GET /GetUser/{id}. The endpoint checks the id with GetUserValidator, and the handler
 * looks the user up through UserRepository, cache first. The outcome maps to 400 for invalid
 * input, 200 with the user, or 404 when none exists.
 */
using FluentValidation;
using QuareVo.Shared.ApiResults;
using UserService.Persistence;

namespace UserService.Features;

public record GetUserRequest(int Id);

public record GetUserResponse(User? User);

public class GetUserValidator : AbstractValidator<GetUserRequest>
{
    public GetUserValidator()
    {
        // SERIAL ids start at 1.
        RuleFor(request => request.Id).GreaterThan(0);
    }
}

public class GetUserHandler(UserRepository repository)
{
    /// <summary>
    /// A null user becomes a failed ApiResult carrying a message; a found user is wrapped in
    /// GetUserResponse.
    /// </summary>
    public async Task<ApiResult<GetUserResponse>> Handle(GetUserRequest request, CancellationToken cancellationToken)
    {
        User? user = await repository.GetUserByIdAsync(request.Id, cancellationToken);

        if (user is null)
            return new(false, "The requested user was not found.");

        return new(new(user));
    }
}

public static class GetUserEndpoint
{
    public static void Register(IEndpointRouteBuilder app)
    {
        app.MapGet("/GetUser/{id}", async (
            int id,
            GetUserValidator validator,
            GetUserHandler handler,
            CancellationToken cancellationToken) =>
        {
            GetUserRequest request = new(id);

            var validationResult = await validator.ValidateAsync(request, cancellationToken);

            // All validation messages are joined with newlines into one Message, so the client
            // sees every rule that failed.
            if (!validationResult.IsValid)
                return Results.BadRequest(new ApiResult<GetUserResponse>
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
