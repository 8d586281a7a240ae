/*
 * Registers the service's dependencies and its message bus. The cache, encryptor and password
 * generator are singletons. The context, repository, service, handlers and validators are scoped,
 * so each request or consumed message gets its own instances. Four consumers are attached to
 * RabbitMQ, whose connection settings come from environment variables or from Vault.
 */
using UserService.Services;
using UserService.Persistence;
using FluentValidation;
using UserService.Features;
using MassTransit;
using UserService.Consumers;
using QuareVo.Shared.Cache;
using QuareVo.Shared.Encrypt;
using QuareVo.Shared.Vault;

namespace UserService.Extensions;

public static class ServiceExtensions
{
    public static IServiceCollection RegisterServices(this IServiceCollection services, IConfiguration configuration)
    {
        // Services
        services.AddScoped<UserService.Services.UserService>();

        // Cache and encrypt
        services.AddSingleton<IDistributedCache, RedisCache>();
        services.AddSingleton<DataEncryptor>();
        services.AddSingleton<PassGenerator>();

        // Initializer
        services.AddScoped<DatabaseInitializer>();

        // Repositories
        services.AddScoped<DapperContext>();
        services.AddScoped<UserRepository>();

        // Handlers
        services.AddScoped<GetUserHandler>();
        services.AddScoped<GetUserByEmailHandler>();

        // Validators
        services.AddScoped<GetUserValidator>();
        services.AddScoped<GetUserByEmailValidator>();

        // MassTransit
        services.AddMassTransit(x =>
        {
            // Queue names are built from the consumer class names in kebab case, for example
            // user-registered.
            x.SetKebabCaseEndpointNameFormatter();

			// Consumers
            x.AddConsumer<UserRegisteredConsumer>();
            x.AddConsumer<UserLoggedInConsumer>();
            x.AddConsumer<WorkspaceCreatedConsumer>();
            x.AddConsumer<WorkspaceDeletedConsumer>();

            x.UsingRabbitMq((context, cfg) =>
            {
                var host = Environment.GetEnvironmentVariable("RABBITMQ_HOST");        
                var port = Environment.GetEnvironmentVariable("RABBITMQ_PORT");
                var username = Environment.GetEnvironmentVariable("RABBITMQ_USER");
                var password = Environment.GetEnvironmentVariable("RABBITMQ_PASSWORD");

                // If any one of the four variables is missing or empty, all four take their Vault
                // values, including those that were set.
                if (string.IsNullOrEmpty(host)
                        || string.IsNullOrEmpty(port)
                        || string.IsNullOrEmpty(username)
                        || string.IsNullOrEmpty(password))
                {
                    // Blocks on the async Vault call because this configuration callback is
                    // synchronous.
                    var vaultPackage = VaultClient.GetSecretAsync("secret/renbenor/").GetAwaiter().GetResult();
                    
                    host = vaultPackage.data.data.RABBITMQ_HOST;
                    port = vaultPackage.data.data.RABBITMQ_PORT;
                    username = vaultPackage.data.data.RABBITMQ_USER;
                    password = vaultPackage.data.data.RABBITMQ_PASSWORD;
                }

                // ushort.Parse throws when the port is missing or not a number from 0 to 65535, so
                // a bad port fails bus configuration.
                cfg.Host(host, ushort.Parse(port), "/", h =>
                {
                    h.Username(username);
                    h.Password(password);
                });

                // Creates a receive endpoint for each registered consumer, named by the formatter
                // above.
                cfg.ConfigureEndpoints(context);
            });
        });

        return services;
    }
}
