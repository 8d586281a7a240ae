/*
 * Runs UserService in memory against the PostgreSQL, Redis and RabbitMQ named by environment
 * variables. Rows are seeded directly with Dapper, and the service is driven through HTTP and
 * published events. Event handling is asynchronous, so results are checked by polling the Users
 * table with WaitForUserAsync rather than right after Publish. Test parallelization is turned off
 * for the assembly, because the tests share these stores and one of them clears
 * DB_CONNECTION_STRING for the whole process.
 */
using System.Net;
using System.Net.Http.Json;
using Dapper;
using MassTransit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using QuareVo.Caching.Services;
using QuareVo.Messaging.Events;
using QuareVo.Messaging.Events.Workspace;
using QuareVo.Shared.ApiResults;
using UserService.Features;
using UserService.Persistence;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests;

// Runs UserService as Program.cs joins it, against the local PostgreSQL, Redis and RabbitMQ.
public class UserServiceTests(WebApplicationFactory<GetUserHandler> factory) : IClassFixture<WebApplicationFactory<GetUserHandler>>
{
    private readonly HttpClient _client = factory.CreateClient();

    private static NpgsqlConnection Database() => new(Environment.GetEnvironmentVariable("DB_CONNECTION_STRING"));

    /// <summary>
    /// Each call uses a new Guid-based address so rows from earlier runs don't clash on e-mail, and
    /// RETURNING * gives back the row with its generated Id.
    /// </summary>
    private static async Task<User> InsertUserAsync(int workspaces = 0)
    {
        await using var connection = Database();
        return await connection.QuerySingleAsync<User>(
            "INSERT INTO Users (Name, Email, InTotalWorkspaces) VALUES ('Test', @Email, @Workspaces) RETURNING *;",
            new { Email = $"{Guid.NewGuid():N}@example.com", Workspaces = workspaces });
    }

    /// <summary>
    /// Polls up to 100 times, 200 ms apart, about 20 seconds in all, and returns the first row that
    /// satisfies done, or null when time runs out.
    /// </summary>
    private static async Task<User?> WaitForUserAsync(string sql, object param, Func<User, bool> done)
    {
        await using var connection = Database();
        for (var i = 0; i < 100; i++)
        {
            var user = await connection.QueryFirstOrDefaultAsync<User>(sql, param);
            if (user is not null && done(user)) return user;
            await Task.Delay(200);
        }
        return null;
    }

    [Fact]
    public async Task GetUser_answers_the_row_then_serves_it_from_redis_404_unknown_400_refused()
    {
        var user = await InsertUserAsync();

        var response = await _client.GetAsync($"/GetUser/{user.Id}");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<ApiResult<GetUserResponse>>();
        Assert.Equal(user.Email, body!.Data!.User!.Email);

        // The pause gives the service time to cache the user before the key RedisCache writes,
        // user_service_user_{id}, is read from Redis.
        await Task.Delay(500);
        Assert.NotNull(await RedisClusterConnection.StringGetFromCacheAsync($"user_service_user_{user.Id}"));

        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"/GetUser/{int.MaxValue}")).StatusCode);
        // 0 fails the Id greater-than-0 rule, and the 400 body must carry FluentValidation's
        // message for it.
        var refused = await _client.GetAsync("/GetUser/0");
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("'Id' must be greater than '0'", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task GetUserByEmail_answers_the_id_404_unknown_400_refused()
    {
        var user = await InsertUserAsync();

        // A Guid hex string plus @example.com needs no escaping in the path.
        var body = await _client.GetFromJsonAsync<ApiResult<int?>>($"/GetUserByEmail/{user.Email}");
        Assert.True(body!.IsSuccess);
        Assert.Equal(user.Id, body.Data);

        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("/GetUserByEmail/nobody@example.com")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await _client.GetAsync("/GetUserByEmail/not-an-email")).StatusCode);
    }

    [Fact]
    public async Task UserRegisteredEvent_adds_a_row_with_its_description()
    {
        var bus = factory.Services.GetRequiredService<IBus>();
        var email = $"{Guid.NewGuid():N}@example.com";

        // The row gets its Id from the database, so the test finds it by e-mail, not by the 0 in
        // the event.
        await bus.Publish(new UserRegisteredEvent(0, email, "Registered", "123456") { Description = "About me" });

        var user = await WaitForUserAsync("SELECT * FROM Users WHERE Email = @email", new { email }, _ => true);
        Assert.Equal("Registered", user!.Name);
        Assert.Equal("About me", user.Description);
    }

    [Fact]
    public async Task UserLoggedInEvent_sets_last_login_to_the_event_time()
    {
        var bus = factory.Services.GetRequiredService<IBus>();
        var user = await InsertUserAsync();
        // A fixed UTC time lets the stored LastLogin be compared exactly with the event's time.
        var loggedIn = new UserLoggedInEvent(user.Id) { CreatedDateTime = new DateTime(2026, 5, 4, 3, 2, 1, DateTimeKind.Utc) };

        await bus.Publish(loggedIn);

        var updated = await WaitForUserAsync("SELECT * FROM Users WHERE Id = @Id", new { user.Id }, u => u.LastLogin is not null);
        Assert.Equal(loggedIn.CreatedDateTime, updated!.LastLogin);
    }

    [Fact]
    public async Task WorkspaceCreatedEvent_raises_the_owners_count_once_per_event_and_the_cache_follows()
    {
        var bus = factory.Services.GetRequiredService<IBus>();
        var user = await InsertUserAsync(workspaces: 2);
        // Loading the user first puts it in the cache, so the later GetUser shows whether the
        // cache was updated too.
        await _client.GetAsync($"/GetUser/{user.Id}");
        await Task.Delay(500);

        // Both events for the same owner are published at once, so the count must go from 2 to 4;
        // if one update were lost, the wait for 4 would time out and return null.
        await Task.WhenAll(bus.Publish(new WorkspaceCreatedEvent(10, user.Id)), bus.Publish(new WorkspaceCreatedEvent(11, user.Id)));

        Assert.NotNull(await WaitForUserAsync("SELECT * FROM Users WHERE Id = @Id", new { user.Id }, u => u.InTotalWorkspaces == 4));
        var body = await _client.GetFromJsonAsync<ApiResult<GetUserResponse>>($"/GetUser/{user.Id}");
        Assert.Equal(4, body!.Data!.User!.InTotalWorkspaces);
    }

    [Fact]
    public async Task UserService_throws_when_an_update_finds_no_row()
    {
        using var scope = factory.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<UserService.Services.UserService>();

        // No inserted row has Id -1, so the update finds nothing and must throw
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            service.UpdateUserAsync(new User { Id = -1, Name = "Nobody", Email = $"{Guid.NewGuid():N}@example.com" }));
    }

    [Fact]
    public async Task WorkspaceDeletedEvent_lowers_each_users_count_not_below_zero_and_the_cache_follows()
    {
        var bus = factory.Services.GetRequiredService<IBus>();
        // One member starts at 2 and the other at 0, so the deleted workspace must take the first
        // to 1 and leave the second at 0 rather than -1.
        var member = await InsertUserAsync(workspaces: 2);
        var empty = await InsertUserAsync(workspaces: 0);
        // Only the member is cached first, so the GetUser at the end shows that the cached count
        // followed the database.
        await _client.GetAsync($"/GetUser/{member.Id}");
        await Task.Delay(500);

        await bus.Publish(new WorkspaceDeletedEvent(10, [member.Id, empty.Id]));

        Assert.NotNull(await WaitForUserAsync("SELECT * FROM Users WHERE Id = @Id", new { member.Id }, u => u.InTotalWorkspaces == 1));
        Assert.Equal(0, (await WaitForUserAsync("SELECT * FROM Users WHERE Id = @Id", new { empty.Id }, _ => true))!.InTotalWorkspaces);
        var body = await _client.GetFromJsonAsync<ApiResult<GetUserResponse>>($"/GetUser/{member.Id}");
        Assert.Equal(1, body!.Data!.User!.InTotalWorkspaces);
    }

    [Fact]
    public async Task DapperContext_takes_its_connection_string_from_vault_when_unset()
    {
        // With the variable cleared, DapperContext must read the connection string from Vault, and
        // the test expects it to write that same value back into DB_CONNECTION_STRING. The finally
        // block restores the saved value so the other tests keep it.
        var connectionString = Environment.GetEnvironmentVariable("DB_CONNECTION_STRING");
        Environment.SetEnvironmentVariable("DB_CONNECTION_STRING", null);
        try
        {
            await using var connection = await new DapperContext().CreateConnectionAsync();
            Assert.Equal(1, await connection.ExecuteScalarAsync<int>("SELECT 1"));
            Assert.Equal(connectionString, Environment.GetEnvironmentVariable("DB_CONNECTION_STRING"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("DB_CONNECTION_STRING", connectionString);
        }
    }

    /// <summary>
    /// Ids 0 and -5 are refused and 1 is accepted, matching the Id greater-than-0 rule.
    /// </summary>
    [Theory]
    [InlineData(0, false)]
    [InlineData(-5, false)]
    [InlineData(1, true)]
    public void GetUserValidator_accepts_only_ids_a_serial_row_can_have(int id, bool valid) =>
        Assert.Equal(valid, new GetUserValidator().Validate(new GetUserRequest(id)).IsValid);

    /// <summary>
    /// An empty string and one without @ are refused; a plain address passes.
    /// </summary>
    [Theory]
    [InlineData("", false)]
    [InlineData("no-at-sign", false)]
    [InlineData("ann@example.com", true)]
    public void GetUserByEmailValidator_accepts_only_well_formed_addresses(string email, bool valid) =>
        Assert.Equal(valid, new GetUserByEmailValidator().Validate(new GetUserByEmailRequest(email)).IsValid);
}
