/*
 * Keeps users in Redis through the QuareVo.Caching library, as JSON under user_service_user_{id},
 * with the id also kept under user_service_user_email_{email} so that a lookup by e-mail finds
 * the same entry. Entries expire after an hour.
 */
using System.Text.Json;
using QuareVo.Caching.Abstraction;
using QuareVo.Caching.Services;
using UserService.Persistence;

namespace QuareVo.Shared.Cache;

public class RedisCache : IDistributedCache
{
    private const string Service = "user_service";
    private static readonly TimeSpan Expiration = TimeSpan.FromHours(1);

    private readonly ICacheService _cache = new RedisCacheService();

    public async Task<User?> GetUserByIdAsync(int id)
    {
        var value = await _cache.GetAsync(Service, "user", id.ToString());
        return value is null ? null : JsonSerializer.Deserialize<User>(value);
    }

    public async Task<User?> GetUserByEmailAsync(string email)
    {
        var id = await _cache.GetAsync(Service, "user_email", email);
        if (!int.TryParse(id, out var userId)) return null;

        var user = await GetUserByIdAsync(userId);
        return user?.Email == email ? user : null;
    }

    public async Task SetUserByIdKeyAsync(int id, User user)
    {
        await _cache.SetAsync(Service, "user", id.ToString(), JsonSerializer.Serialize(user), Expiration);
        await _cache.SetAsync(Service, "user_email", user.Email, id.ToString(), Expiration);
    }

    // The cached users go, so their workspace counts are read again from the database.
    public async Task RemoveUsersWorkspacesCountByIdsAsync(IEnumerable<int> userIds)
    {
        foreach (var id in userIds)
            await _cache.RemoveAsync(Service, "user", id.ToString());
    }

    // A user still cached loses one workspace, not below zero.
    public async Task DecrementWorkspacesCountInRangeByKeysAsync(IEnumerable<int> userIds)
    {
        foreach (var id in userIds)
        {
            var user = await GetUserByIdAsync(id);
            if (user is null) continue;

            user.InTotalWorkspaces = Math.Max(user.InTotalWorkspaces - 1, 0);
            await SetUserByIdKeyAsync(id, user);
        }
    }
}
