/*
 * Tests MSHttpClient and MicroserviceEndpoints against a small ASP.NET Core server started on a
 * loopback port for each test. Successful replies of every verb must be parsed into Data. Failed
 * statuses must carry the response text and status code. Bodies that don't parse, and connections
 * that fail, must come back as 400 results.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using QuareVo.Communication;
using Xunit;

namespace Backend.Tests;

public record Item(string Name);

// MSHttpClient against a small server on loopback.
public class CommunicationTests : IAsyncLifetime
{
    private WebApplication _server = null!;
    private string _url = null!;

    public async Task InitializeAsync()
    {
        _server = WebApplication.CreateBuilder().Build();
        // Port 0 lets the system pick a free port; after StartAsync, Urls holds the bound address,
        // which is read into _url.
        _server.Urls.Add("http://127.0.0.1:0");
        // GET and DELETE share this handler so DeleteAsync can be seen parsing a body, not just
        // reporting success.
        _server.MapMethods("/item", ["GET", "DELETE"], () => new Item("got"));
        _server.MapPost("/item", (Item item) => item);
        _server.MapPut("/item", (Item item) => item with { Name = item.Name + "!" });
        _server.MapPost("/upload", async (HttpRequest request) => new Item((await request.ReadFormAsync()).Files[0].FileName));
        _server.MapGet("/fail", () => Results.Text("boom", statusCode: 500));
        _server.MapDelete("/fail", () => Results.Text("boom", statusCode: 500));
        // A 204 with no body, used to check that an empty success still reports IsSuccess.
        _server.MapDelete("/gone", () => Results.NoContent());
        // Claims JSON but sends text that can't be parsed, which the client must turn into a 400.
        _server.MapGet("/malformed", () => Results.Text("{not json", "application/json"));
        await _server.StartAsync();
        _url = _server.Urls.First();
    }

    public async Task DisposeAsync() => await _server.DisposeAsync();

    [Fact]
    public async Task Each_call_parses_a_successful_body_into_T()
    {
        var client = new MSHttpClient();
        var form = new MultipartFormDataContent { { new ByteArrayContent([1, 2]), "file", "a.bin" } };

        Assert.Equal("got", (await client.GetAsync<Item>($"{_url}/item")).Data!.Name);
        Assert.Equal("sent", (await client.PostAsync<Item, Item>($"{_url}/item", new Item("sent"))).Data!.Name);
        Assert.Equal("a.bin", (await client.PostAsync<Item>($"{_url}/upload", form)).Data!.Name);
        Assert.Equal("put!", (await client.PutAsync<Item, Item>($"{_url}/item", new Item("put"))).Data!.Name);
        var deleted = await client.DeleteAsync<Item>($"{_url}/item");
        Assert.True(deleted.IsSuccess);
        Assert.Equal("got", deleted.Data!.Name);
        Assert.True((await client.DeleteAsync<Item>($"{_url}/gone")).IsSuccess);
    }

    [Fact]
    public void GetUserByEmail_keeps_the_whole_email_in_the_last_path_segment()
    {
        // The address holds #, / and ?, which would end or split the path if left unescaped; the
        // whole of it must come back from the segment after /api/user/email/.
        var url = new Uri(MicroserviceEndpoints.UserService.GetUserByEmail("ann#1/x?y@example.com"));

        Assert.Equal("ann#1/x?y@example.com", Uri.UnescapeDataString(url.AbsolutePath.Split("/api/user/email/")[1]));
    }

    [Fact]
    public async Task Failed_statuses_carry_the_body_and_throws_give_400()
    {
        var client = new MSHttpClient();

        var failed = await client.GetAsync<Item>($"{_url}/fail");
        Assert.False(failed.IsSuccess);
        Assert.Equal("boom", failed.Message);
        Assert.Equal(500, failed.StatusCode);

        var failedDelete = await client.DeleteAsync<Item>($"{_url}/fail");
        Assert.Equal("boom", failedDelete.Message);
        Assert.Equal(500, failedDelete.StatusCode);

        Assert.Equal(400, (await client.GetAsync<Item>($"{_url}/malformed")).StatusCode);
        // Nothing is expected to listen on loopback port 1, so the connection fails and the client
        // must answer a failed 400 instead of throwing.
        var refused = await client.GetAsync<Item>("http://127.0.0.1:1/item");
        Assert.False(refused.IsSuccess);
        Assert.Equal(400, refused.StatusCode);
    }
}
