/*
 * Runs FileService in memory through WebApplicationFactory, which locates the app through the
 * assembly of UploadFileHandler. Its effects are checked in the test-container container, read
 * directly with AZURE_STORAGE_CONNECTION_STRING. Uploads to workspace 7 must land under 7/ with
 * the file's name. A delete must remove the blob, and a second delete must fail.
 */
using System.Net;
using System.Net.Http.Json;
using Azure.Storage.Blobs;
using FileService.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using QuareVo.Shared.ApiResults;
using Xunit;

namespace Backend.Tests;

// Runs FileService as its Program.cs joins it, against the local Azurite.
public class FileServiceTests(WebApplicationFactory<UploadFileHandler> factory) : IClassFixture<WebApplicationFactory<UploadFileHandler>>
{
    private readonly HttpClient _client = factory.CreateClient();

    /// <summary>
    /// Posts the text as notes.txt and requires 200. It then turns the URL in Data into the
    /// unescaped blob path after /test-container/, so a URL ending /test-container/7/notes.txt
    /// gives 7/notes.txt.
    /// </summary>
    private async Task<string> UploadAsync(string text)
    {
        using var form = new MultipartFormDataContent { { new StringContent(text), "file", "notes.txt" } };
        var response = await _client.PostAsync("api/workspace/7/files", form);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var url = (await response.Content.ReadFromJsonAsync<ApiResult<string?>>())!.Data!;
        return Uri.UnescapeDataString(new Uri(url).AbsolutePath.Split("/test-container/")[1]);
    }

    private static BlobClient Blob(string path) =>
        new(Environment.GetEnvironmentVariable("AZURE_STORAGE_CONNECTION_STRING"), "test-container", path);

    [Fact]
    public async Task Upload_stores_the_file_and_answers_its_url_and_refuses_a_missing_file()
    {
        var path = await UploadAsync("hello");

        Assert.Equal("7/notes.txt", path);
        Assert.Equal("hello", (await Blob(path).DownloadContentAsync()).Value.Content.ToString());

        // The only part is named note, not file, so the request carries no file and must get a 400
        // with the validator's "A file is required." message.
        var refused = await _client.PostAsync("api/workspace/7/files", new MultipartFormDataContent { { new StringContent("x"), "note" } });
        Assert.True(refused.StatusCode == HttpStatusCode.BadRequest, await refused.Content.ReadAsStringAsync());
        Assert.Contains("A file is required.", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Delete_removes_the_blob_and_reports_a_second_delete_as_failed()
    {
        var path = await UploadAsync("bye");

        var deleted = await (await _client.DeleteAsync($"files/{path}")).Content.ReadFromJsonAsync<ApiResult<object?>>();
        Assert.True(deleted!.IsSuccess);
        Assert.False((await Blob(path).ExistsAsync()).Value);

        // The blob is already gone, so the same delete must now report failure with this message.
        var again = await (await _client.DeleteAsync($"files/{path}")).Content.ReadFromJsonAsync<ApiResult<object?>>();
        Assert.False(again!.IsSuccess);
        Assert.Equal("Failed to delete file", again.Message);
    }
}
