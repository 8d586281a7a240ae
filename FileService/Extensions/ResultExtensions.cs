/*
 * Turns the handlers' ApiResults into HTTP answers with the result as JSON.
 */
using QuareVo.Shared.ApiResults;

namespace FileService.Extensions;

public static class ResultExtensions
{
    public static IResult ToInvalidHttpResult<T>(this ApiResult<T> result) => Results.BadRequest(result);

    public static IResult ToHttpResult<T>(this ApiResult<T> result) => Results.Json(result, statusCode: result.StatusCode);
}
