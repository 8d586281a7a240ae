/*
 * Creates the Users table at startup only if it does not exist yet, so repeated runs keep existing
 * rows.
 */
using Dapper;

namespace UserService.Persistence;

public class DatabaseInitializer(DapperContext context)
{
	public async Task InitializeDatabaseAsync()
	{
		using var connection = await context.CreateConnectionAsync();

		// Email is UNIQUE, so inserting a second user with the same address fails in the database.
		var createTableScript = @"
			CREATE TABLE IF NOT EXISTS Users (
				Id SERIAL PRIMARY KEY,
				Name VARCHAR(200) NOT NULL,
				Email VARCHAR(200) NOT NULL UNIQUE,
				Description TEXT,
				InTotalWorkspaces INTEGER NOT NULL DEFAULT 0,
				LastLogin TIMESTAMP,
				RegistrationDate TIMESTAMP NOT NULL DEFAULT NOW(),
				UpdatedAt TIMESTAMP
			);
		";

		await connection.ExecuteAsync(createTableScript);
	}
}
