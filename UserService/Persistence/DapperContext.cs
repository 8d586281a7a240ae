/*
 * Opens a new PostgreSQL connection on each call, and the caller must dispose it. The connection
 * string comes from DB_CONNECTION_STRING. When that is unset, it is read from Vault up to ten
 * times, a second apart, and written back to the variable so later calls in the process skip
 * Vault. Opening is then tried up to ten times, a second apart. Running out of tries in either
 * loop throws InvalidOperationException.
 */
using System.Data;
using QuareVo.Shared.Vault;
using Npgsql;

namespace UserService.Persistence;

public class DapperContext
{
    public async Task<NpgsqlConnection> CreateConnectionAsync()
    {
        int tries = 10;

        var connectionString = Environment.GetEnvironmentVariable("DB_CONNECTION_STRING");

		if (connectionString is null)
		{
			while (tries > 0)
			{
				var vaultPackage = await VaultClient.GetSecretAsync("secret/renbenor/");
				connectionString = vaultPackage.data.data.DB_CONNECTION_STRING;

				if (!string.IsNullOrEmpty(connectionString))
				{
					Environment.SetEnvironmentVariable("DB_CONNECTION_STRING", connectionString);
					break;
				}

				tries--;
				await Task.Delay(1000);

				if (tries <= 0)
				{
					throw new InvalidOperationException("DB_CONNECTION_STRING not found.");
				}
			}
		}

        NpgsqlConnection connection = new(connectionString);

		tries = 10;

        while (tries > 0)
        {
            if (connection.State == ConnectionState.Open)
                return connection;
            
            try
            {
                await connection.OpenAsync();
                break;
            }
            catch
            {
                tries--;
                await Task.Delay(1000);

                if (tries <= 0)
                {
                    throw new InvalidOperationException("Connection to the database failed.");
                }
            }
        }

        return connection;
    }
}
