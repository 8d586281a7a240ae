/*
 * Lets callers make HTTP calls without handling exceptions themselves: each method builds an
 * HttpRequestMessage, sends it through Constants.Http.HttpClient and turns the outcome into an
 * ApiResult. A success status leads to JSON deserialization of the body into the requested type.
 * Any other status reads the body as text and wraps it in an exception result with that status.
 * Anything thrown along the way, including cancellation and JSON parse errors, is caught and
 * returned as a result with 400. The class keeps no state of its own, so calls share only that
 * client.
 */
using QuareVo.Shared.ApiResults;
using System.Net.Http.Json;
using System.Text.Json;
using System.Net.Http.Headers;

namespace QuareVo.Communication;

/// <summary>
/// All five methods follow the same steps: try, send, check the status, then parse. A change to the
/// error mapping has to be repeated in each of them.
/// </summary>
public class MSHttpClient
{
    /// <summary>
    /// Gửi yêu cầu GET đến url và auto parse dữ liệu thành T.
    /// Bao bọc kết quả trong ApiResult<T>.
    /// </summary>
    public async Task<ApiResult<T>> GetAsync<T>(string url, CancellationToken cancellationToken = default)
    {
        // The try covers both sending and reading the body. A network failure, a timeout, a
        // cancellation or malformed JSON all reach the catch below and come back as a 400 result
        // instead of being thrown.
        try
        {
            // build request
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // send request
            using var response = await Constants.Http.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            // return the response as string in case the response is not successful
            if (!response.IsSuccessStatusCode)
            {
                // ResponseHeadersRead let SendAsync return before the body arrived, so the body is
                // read here while the using-scoped response is still open. For example, a 500
                // reply with body "boom" gives an exception whose message is "boom", with 500
                // passed as the code.
                var res = await response.Content.ReadAsStringAsync(cancellationToken);
                return ApiResult<T>.FromException(new Exception(res), (int)response.StatusCode);
            }

            // parse response, return success and data if the response is successful
            var data = await response.Content.ReadFromJsonAsync<T>(cancellationToken);
            // If the body is the JSON literal null, data is default(T) and Success still carries
            // it. An empty body instead makes ReadFromJsonAsync throw, which ends in the catch as
            // a 400 result.
            return ApiResult<T>.Success(data);
        }
        catch (Exception ex)
        {
            // something wrong
            return ApiResult<T>.FromException(ex, 400);
        }
    }

    /// <summary>
    /// Gửi yêu cầu POST đến url và auto parse dữ liệu thành TResponse.
    /// Bao bọc kết quả trong ApiResult<TResponse>.
    /// </summary>
    public async Task<ApiResult<TResponse>> PostAsync<TRequest, TResponse>(string url, TRequest request, CancellationToken cancellationToken = default)
    {
        // JsonContent.Create serializes the request with the web defaults, so property names are
        // sent in camelCase.
        try
        {
            // build request
            using var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = JsonContent.Create(request)
            };
            // send request
            using var response = await Constants.Http.HttpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            // return the response as string in case the response is not successful
            if (!response.IsSuccessStatusCode)
            {
                // As in GetAsync, the body text becomes the message and the failing status is
                // passed.
                var res = await response.Content.ReadAsStringAsync(cancellationToken);
                return ApiResult<TResponse>.FromException(new Exception(res), (int)response.StatusCode);
            }

            // parse response, return success and data if the response is successful
            var data = await response.Content.ReadFromJsonAsync<TResponse>(cancellationToken);
            return ApiResult<TResponse>.Success(data);
        }
        catch (Exception ex)
        {
            // something wrong
            return ApiResult<TResponse>.FromException(ex, 400);
        }
    }

    /// <summary>
    /// Gửi yêu cầu POST đến url với MultipartFormDataContent và auto parse dữ liệu thành TResponse.
    /// Bao bọc kết quả trong ApiResult<TResponse>.
    /// </summary>
    public async Task<ApiResult<TResponse>> PostAsync<TResponse>(string url, MultipartFormDataContent content, CancellationToken cancellationToken = default)
    {
        // The caller's MultipartFormDataContent becomes the request content. It is disposed
        // together with requestMessage when the method returns, so the same instance cannot be
        // sent again.
        try
        {
            // build request
            using var requestMessage = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = content
            };
            // send request
            using var response = await Constants.Http.HttpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            // return the response as string in case the response is not successful
            if (!response.IsSuccessStatusCode)
            {
                var res = await response.Content.ReadAsStringAsync(cancellationToken);
                return ApiResult<TResponse>.FromException(new Exception(res), (int)response.StatusCode);
            }

            // parse response, return success and data if the response is successful
            var data = await response.Content.ReadFromJsonAsync<TResponse>(cancellationToken);
            return ApiResult<TResponse>.Success(data);
        }
        catch (Exception ex)
        {
            // something wrong
            return ApiResult<TResponse>.FromException(ex, 400);
        }
    }

    /// <summary>
    /// Gửi yêu cầu PUT đến url. Auto parse dữ liệu thành TResponse.
    /// Bao bọc kết quả trong ApiResult<TResponse>.
    /// </summary>
    public async Task<ApiResult<TResponse>> PutAsync<TRequest, TResponse>(string url, TRequest request, CancellationToken cancellationToken = default)
    {
        // The request object is serialized as in the JSON PostAsync.
        try
        {
            // build request
            using var requestMessage = new HttpRequestMessage(HttpMethod.Put, url)
            {
                Content = JsonContent.Create(request)
            };
            // send request
            using var response = await Constants.Http.HttpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            // return the response as string in case the response is not successful
            if (!response.IsSuccessStatusCode)
            {
                var res = await response.Content.ReadAsStringAsync(cancellationToken);
                return ApiResult<TResponse>.FromException(new Exception(res), (int)response.StatusCode);
            }

            // parse response, return success and data if the response is successful
            var data = await response.Content.ReadFromJsonAsync<TResponse>(cancellationToken);
            return ApiResult<TResponse>.Success(data);
        }
        catch (Exception ex)
        {
            // something wrong
            return ApiResult<TResponse>.FromException(ex, 400);
        }
    }

    /// <summary>
    /// Gửi yêu cầu DELETE đến url. Auto parse dữ liệu thành TResponse.
    /// Bao bọc kết quả trong ApiResult<TResponse>.
    /// </summary>
    public async Task<ApiResult<TResponse>> DeleteAsync<TResponse>(string url, CancellationToken cancellationToken = default)
    {
        // DELETE sends no body, and a reply is parsed as JSON only when it has one. A success with
        // an empty body, such as a 204, gives a success without data.
        try
        {
            // build request
            using var request = new HttpRequestMessage(HttpMethod.Delete, url);
            // send request
            using var response = await Constants.Http.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            // return the response as string in case the response is not successful
            if (!response.IsSuccessStatusCode)
            {
                var res = await response.Content.ReadAsStringAsync(cancellationToken);
                return ApiResult<TResponse>.FromException(new Exception(res), (int)response.StatusCode);
            }

            if (response.StatusCode == System.Net.HttpStatusCode.NoContent || response.Content.Headers.ContentLength == 0)
                return ApiResult<TResponse>.Success(default);

            // parse response, return success and data if the response is successful
            var data = await response.Content.ReadFromJsonAsync<TResponse>(cancellationToken);
            return ApiResult<TResponse>.Success(data);
        }
        catch (Exception ex)
        {
            // something wrong
            return ApiResult<TResponse>.FromException(ex, 400);
        }
    }
}
