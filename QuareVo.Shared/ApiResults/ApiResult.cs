/*
 * The outcome of a call between services: whether it succeeded, its status code, a title and
 * message, the data and any errors. A result built without arguments is a success with 200.
 */
namespace QuareVo.Shared.ApiResults;

public class ApiResult<T>
{
    public ApiResult()
    {
    }

    public ApiResult(bool isSuccess, int statusCode, string title, string message, T data, string[] errors)
    {
        IsSuccess = isSuccess;
        StatusCode = statusCode;
        Title = title;
        Message = message;
        Data = data;
        Errors = errors;
    }

    public ApiResult(bool isSuccess, string message)
    {
        IsSuccess = isSuccess;
        Message = message;
    }

    public ApiResult(T data)
    {
        Data = data;
    }

    public bool IsSuccess { get; set; } = true;

    public int StatusCode { get; set; } = 200;

    public string Title { get; set; } = "";

    public string Message { get; set; } = "";

    public T? Data { get; set; }

    public string[] Errors { get; set; } = [];

    public static ApiResult<T> Success(T? data) => new() { Data = data };

    public static ApiResult<T> FromException(Exception ex, int code = default) =>
        new() { IsSuccess = false, StatusCode = code, Message = ex.Message };
}
