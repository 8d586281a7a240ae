/*
 * The user cache that UserRepository reads first and keeps up to date.
 */
using UserService.Persistence;

namespace QuareVo.Shared.Cache;

public interface IDistributedCache
{
    Task<User?> GetUserByIdAsync(int id);

    Task<User?> GetUserByEmailAsync(string email);

    Task SetUserByIdKeyAsync(int id, User user);

    Task RemoveUsersWorkspacesCountByIdsAsync(IEnumerable<int> userIds);

    Task DecrementWorkspacesCountInRangeByKeysAsync(IEnumerable<int> userIds);
}
