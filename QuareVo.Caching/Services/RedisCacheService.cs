/*
 * Caches string values under keys joined as service_objectType_id and passes reads, writes and
 * deletes to the static RedisClusterConnection. Removing without an id instead collects the
 * matching keys from every connected primary server and deletes them one by one, as a cluster
 * refuses one delete of keys in different slots.
 */
using QuareVo.Caching.Abstraction;
using StackExchange.Redis;

namespace QuareVo.Caching.Services;

public class RedisCacheService : ICacheService
{
    public async Task<string> GetAsync(string service, string objectType, string id)
    {
        // For example, service "auth", type "user" and id "42" give "auth_user_42". SetAsync and
        // RemoveAsync build the same form, so their entries line up.
        var key = $"{service}_{objectType}_{id}";
        return await RedisClusterConnection.StringGetFromCacheAsync(key);
    }

    public async Task SetAsync(string service, string objectType, string id, string value, TimeSpan expiration)
    {
        var key = $"{service}_{objectType}_{id}";
        await RedisClusterConnection.StringSetAsync(key, value, expiration);
    }

    public async Task RemoveAsync(string service, string objectType, string id = null)
    {
        // A null, empty or whitespace id switches to removing every entry of the object type.
        if (!string.IsNullOrWhiteSpace(id))
        {
            var key = $"{service}_{objectType}_{id}";
            await RedisClusterConnection.KeyDeleteAsync(key);
        }
        else
        {
            // The arguments are checked only after this, so a disconnected cache returns without
            // throwing.
            if (!await RedisClusterConnection.IsRedisConnectedAsync())
                return;
            if (string.IsNullOrWhiteSpace(service)) throw new ArgumentException(nameof(service));
            if (string.IsNullOrWhiteSpace(objectType)) throw new ArgumentException(nameof(objectType));
            var servers = RedisClusterConnection.Connection!.GetEndPoints()
                .Select(RedisClusterConnection.Connection.GetServer)
                .Where(server => server is { IsConnected: true, IsSlave: false })
                .ToArray();

            if (!servers.Any())
            {
                return;
            }

            // "auth" and "user" give the pattern "auth_user_*".
            var keys = servers
                .SelectMany(server => server.Keys(pattern: $"{service}_{objectType}_*"))
                .ToArray();
            
            await Task.WhenAll(keys.Select(key => RedisClusterConnection.KeyDeleteAsync(key)));
        }
    }
}
