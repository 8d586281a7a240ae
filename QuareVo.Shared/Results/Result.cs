/*
 * Builds the failed results that endpoints answer with.
 */
using QuareVo.Shared.ApiResults;

namespace QuareVo.Shared.Results;

public static class Result
{
    public static ApiResult<object?> BadRequest(string message) =>
        new(false, 400, "Bad Request", message, null, [message]);
}
