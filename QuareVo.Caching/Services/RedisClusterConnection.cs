/*
 * One shared Redis connection for the cache services, opened on first use from
 * REDIS_CONNECTION_STRING (for example 127.0.0.1:6379). A Redis that can't be reached doesn't
 * throw here: the connection keeps retrying and IsRedisConnectedAsync reports false.
 */
using System.Net;
using StackExchange.Redis;

namespace QuareVo.Caching.Services;

public static class RedisClusterConnection
{
    private static readonly Lazy<ConnectionMultiplexer> LazyConnection = new(() =>
    {
        var options = ConfigurationOptions.Parse(
            Environment.GetEnvironmentVariable("REDIS_CONNECTION_STRING") ?? "127.0.0.1:6379");
        options.AbortOnConnectFail = false;
        return ConnectionMultiplexer.Connect(options);
    });

    public static ServerConnection? Connection => new(LazyConnection.Value);

    private static IDatabase Database => LazyConnection.Value.GetDatabase();

    public static async Task<string> StringGetFromCacheAsync(string key) =>
        (await Database.StringGetAsync(key))!;

    public static Task<bool> StringSetAsync(string key, string value, TimeSpan expiration) =>
        Database.StringSetAsync(key, value, expiration);

    public static Task<bool> KeyDeleteAsync(RedisKey key) => Database.KeyDeleteAsync(key);

    public static Task<bool> IsRedisConnectedAsync() => Task.FromResult(LazyConnection.Value.IsConnected);

    /// <summary>
    /// The connection's endpoints and servers, with GetServer taking only an endpoint so that it
    /// can be passed as a method group, as in GetEndPoints().Select(Connection.GetServer).
    /// </summary>
    public class ServerConnection(ConnectionMultiplexer multiplexer)
    {
        public EndPoint[] GetEndPoints() => multiplexer.GetEndPoints();

        public IServer GetServer(EndPoint endpoint) => multiplexer.GetServer(endpoint);
    }
}
