/*
 * Data access for users. Reads look in the distributed cache first and query PostgreSQL only on a
 * miss. Database reads and updates refresh the cache in the background. Each method opens its own
 * connection through DapperContext and disposes it on return. A null token selects the Dapper
 * overload without cancellation; otherwise the token is wrapped in a CommandDefinition.
 */
using Dapper;
using QuareVo.Shared.Cache;
using QuareVo.Shared.Encrypt;

namespace UserService.Persistence;

public class UserRepository(DapperContext context, PassGenerator passGenerator, IDistributedCache cache)
{
	public async Task<User?> GetUserByIdAsync(int id, CancellationToken? cancellationToken = null)
	{
		User? cachedUser = await cache.GetUserByIdAsync(id);
		if (cachedUser is not null) return cachedUser;

		var sql = $@"SELECT * FROM Users WHERE Id = @Id;";

		var param = new { Id = id };

		using var connection = await context.CreateConnectionAsync();

		User? result;

		if (cancellationToken == null)
			result = await connection.QueryFirstOrDefaultAsync<User>(sql, param);
		else
		{
			var commandDefinition = new CommandDefinition(
				sql,
				param,
				cancellationToken: (CancellationToken)cancellationToken
			);

			result = await connection.QueryFirstOrDefaultAsync<User>(commandDefinition);
		}

		// A null result is not cached, so a later lookup of a missing id queries the database
		// again. The cache write runs on a pool thread, so the caller gets the row without waiting
		// for it.
		if (result is not null)
			_ = Task.Run(() =>
			{
                cache.SetUserByIdKeyAsync(id, result);
			});

		return result;
	}

	public async Task<User?> GetUserByEmailAsync(string email, CancellationToken? cancellationToken = null)
	{
		User? cachedUser = await cache.GetUserByEmailAsync(email);
		if (cachedUser is not null) return cachedUser;

		var sql = $@"SELECT * FROM Users WHERE Email = @Email;";

		var param = new { Email = email };

		using var connection = await context.CreateConnectionAsync();

		User? result;

		if (cancellationToken == null)
			result = await connection.QueryFirstOrDefaultAsync<User>(sql, param);
		else
		{
			var commandDefinition = new CommandDefinition(
				sql,
				param,
				cancellationToken: (CancellationToken)cancellationToken
			);

			result = await connection.QueryFirstOrDefaultAsync<User>(commandDefinition);
		}

		if (result is not null)
			_ = Task.Run(() =>
			{
                // The row found by e-mail is cached under its id key, so a following lookup by
                // that id can be served from the cache.
                cache.SetUserByIdKeyAsync(result.Id, result);
			});

		return result;
	}

	/// <summary>
	/// Returns true when exactly one row was inserted.
	/// </summary>
	public async Task<bool> CreateUserAsync(User user, CancellationToken? cancellationToken = null)
	{
		var sql = $@"
			INSERT INTO Users (
				Name,
				Email,
				Description,
				InTotalWorkspaces,
				LastLogin,
				RegistrationDate
			)
			VALUES
			(
				@Name,
				@Email,
				@Description,
				@InTotalWorkspaces,
				@LastLogin,
				@RegistrationDate
			);
		";

		// RegistrationDate is stamped with the current UTC time here, whatever the passed object
		// holds.
		var param = new
		{
			Id = user.Id,
			Name = user.Name,
			Email = user.Email,
			Description = user.Description,
			InTotalWorkspaces = user.InTotalWorkspaces,
			LastLogin = user.LastLogin,
			RegistrationDate = DateTime.UtcNow
		};

		using var connection = await context.CreateConnectionAsync();

		// A duplicate e-mail breaks the UNIQUE constraint and surfaces as an exception from
		// Npgsql, not as a false result.
		if (cancellationToken == null)
			return await connection.ExecuteAsync(sql, param) == 1;
		else
		{
			var commandDefinition = new CommandDefinition(
				sql,
				param,
				cancellationToken: (CancellationToken)cancellationToken
			);

			return await connection.ExecuteAsync(commandDefinition) == 1;
		}
	}

	public async Task<bool> UpdateUserAsync(User user, CancellationToken? cancellationToken = null)
	{
		// Every listed column is overwritten from the passed object, so callers pass a fully
		// loaded user, as UserLoggedInConsumer does after reading it.
		var sql = $@"
			UPDATE Users SET
				Name = @Name,
				Email = @Email,
				Description = @Description,
				InTotalWorkspaces = @InTotalWorkspaces,
				LastLogin = @LastLogin,
				UpdatedAt = @UpdatedAt
			WHERE Id = @Id;
		";

		var param = new
		{
			Id = user.Id,
			Name = user.Name,
			Email = user.Email,
			Description = user.Description,
			InTotalWorkspaces = user.InTotalWorkspaces,
			LastLogin = user.LastLogin,
			UpdatedAt = DateTime.UtcNow
		};

		using var connection = await context.CreateConnectionAsync();

		// True only when exactly one row has the given id.
		var result = cancellationToken is null
			? await connection.ExecuteAsync(sql, param) == 1
			: await connection.ExecuteAsync(new CommandDefinition(
				sql,
				param,
				cancellationToken: (CancellationToken)cancellationToken)) == 1;

		// The passed object itself is cached under its id in the background once the update has
		// run.
		_ = Task.Run(async () =>
		{
			await cache.SetUserByIdKeyAsync(user.Id, user);
		});

		return result;
	}

	/// <summary>
	/// Adds one in a single statement, so concurrent events each count, then drops the cached row
	/// so that the next read takes the new count from the database.
	/// </summary>
	public async Task<bool> IncrementWorkspaceCountAsync(int userId)
	{
		const string sql = """
			UPDATE Users 
			SET InTotalWorkspaces = InTotalWorkspaces + 1, 
				UpdatedAt = CURRENT_TIMESTAMP 
			WHERE Id = @Id;
		""";

		using var connection = await context.CreateConnectionAsync();
		int affectedRows = await connection.ExecuteAsync(sql, new { Id = userId });

		await cache.RemoveUsersWorkspacesCountByIdsAsync([userId]);

		return affectedRows == 1;
	}

	/// <summary>
	/// Duplicates are removed first, so a user listed twice still loses only one workspace per
	/// call. Both cache calls run concurrently and finish before the database is touched.
	/// </summary>
	public async Task<bool> DecrementWorkspaceCountsAsync(
		IEnumerable<int> userIds,
		CancellationToken cancellationToken = default)
	{
		// Подготовка уникальных ID и операции с кэшем
		var uniqueUserIds = userIds.Distinct().ToList();

		await Task.WhenAll(
			cache.RemoveUsersWorkspacesCountByIdsAsync(uniqueUserIds),
			cache.DecrementWorkspacesCountInRangeByKeysAsync(uniqueUserIds)
		);

		// GREATEST keeps counts from going below zero: for ids [3, 3, 5], user 3 at 0 stays 0 and
		// user 5 goes from 2 to 1.
		const string sql = """
			UPDATE Users 
			SET InTotalWorkspaces = GREATEST(InTotalWorkspaces - 1, 0), 
				UpdatedAt = CURRENT_TIMESTAMP 
			WHERE Id = ANY(@UserIds);
		""";

		var param = new { UserIds = uniqueUserIds.ToArray() };

		using var connection = await context.CreateConnectionAsync();
        var commandDefinition = new CommandDefinition(
            sql, 
            param, 
            cancellationToken: cancellationToken
        );

        int affectedRows = await connection.ExecuteAsync(commandDefinition);

        // True when any row matched; an empty or wholly unknown id list gives false.
        return affectedRows > 0;
	}
}
