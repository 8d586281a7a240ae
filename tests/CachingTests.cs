/*
 * Checks RedisCacheService against a running Redis: values set by service, type and id read back,
 * removing one id leaves its siblings, and removing by type alone clears every id of that type but
 * not another type's entries.
 */
using QuareVo.Caching.Services;
using Xunit;

namespace Backend.Tests;

public class CachingTests
{
    [Fact]
    public async Task RedisCacheService_sets_gets_and_removes_one_entry_or_a_whole_type()
    {
        var cache = new RedisCacheService();
        // A new type name per run keeps entries left from earlier runs from matching the Null
        // checks.
        var type = $"type{Guid.NewGuid():N}";

        await cache.SetAsync("test", type, "1", "one", TimeSpan.FromMinutes(1));
        await cache.SetAsync("test", type, "2", "two", TimeSpan.FromMinutes(1));
        await cache.SetAsync("test", "other", "1", "kept", TimeSpan.FromMinutes(1));
        for (var i = 3; i < 10; i++) await cache.SetAsync("test", type, $"{i}", "more", TimeSpan.FromMinutes(1));
        Assert.Equal("one", await cache.GetAsync("test", type, "1"));

        await cache.RemoveAsync("test", type, "1");
        Assert.Null(await cache.GetAsync("test", type, "1"));
        Assert.Equal("two", await cache.GetAsync("test", type, "2"));

        await cache.RemoveAsync("test", type);
        for (var i = 2; i < 10; i++) Assert.Null(await cache.GetAsync("test", type, $"{i}"));
        Assert.Equal("kept", await cache.GetAsync("test", "other", "1"));
    }
}
