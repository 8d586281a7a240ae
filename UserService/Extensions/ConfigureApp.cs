/*
 * Runs DatabaseInitializer once at startup inside a scope, because it and DapperContext are
 * registered as scoped; the scope disposes them afterwards.
 */
using UserService.Persistence;

namespace UserService.Extensions;

public static class ConfigureApp
{
    public static async Task InitializeDatabaseAsync(this WebApplication app)
    {
        using var scope = app.Services.CreateScope();
        var initializer = scope.ServiceProvider.GetRequiredService<DatabaseInitializer>();
        
        await initializer.InitializeDatabaseAsync();
    }
}
