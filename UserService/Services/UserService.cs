/*
 * Wraps UserRepository calls in loops that try again, with no delay, up to ten passes, when an
 * e-mail lookup finds nothing or a write reports no matching row; a write that fails all ten
 * throws.
 */
using UserService.Persistence;

namespace UserService.Services;

public class UserService(UserRepository repository)
{
	public async Task<User?> GetUserByIdAsync(int id, CancellationToken? cancellationToken = null)
	{
		int tries = 10;

		while (tries > 0)
		{
			// A null token calls the repository overload without one; otherwise the token is
			// passed on to the query.
			if (cancellationToken == null)
				return await repository.GetUserByIdAsync(id);
			else
				return await repository.GetUserByIdAsync(id, cancellationToken);
		}

		return null;
	}

	public async Task<User?> GetUserByEmailAsync(string email)
	{
		int tries = 10;

		while (tries > 0)
		{
			var result = await repository.GetUserByEmailAsync(email);

			// A miss repeats the whole cache-then-database lookup, so an unknown address costs ten
			// lookups before null comes back.
			if (result is null)
				tries--;
			else
				return result;
		}

		return null;
	}

	public async Task CreateUserAsync(User user)
	{
		int tries = 10;

		while (tries > 0)
		{
			if (await repository.CreateUserAsync(user))
				return;
			else
				tries--;
		}

		throw new InvalidOperationException($"User {user.Id} was not saved after ten tries.");
	}

	public async Task UpdateUserAsync(User user)
	{
		int tries = 10;

		while (tries > 0)
		{
			if (await repository.UpdateUserAsync(user))
				return;
			else
				tries--;
		}

		throw new InvalidOperationException($"User {user.Id} was not saved after ten tries.");
	}

	public Task<bool> IncrementWorkspacesCountAsync(int userId) => repository.IncrementWorkspaceCountAsync(userId);

	public async Task<bool> DecrementWorkspacesCountAsync(IEnumerable<int> userIds)
	{
		int tries = 10;

		while (tries > 0)
		{
			if (await repository.DecrementWorkspaceCountsAsync(userIds))
				return true;
			else
				tries--;
		}

		return false;
	}
}
