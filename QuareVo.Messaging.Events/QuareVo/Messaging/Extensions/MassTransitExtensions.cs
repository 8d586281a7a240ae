/*
 * Registers MassTransit on the service collection with a RabbitMQ transport. Every consumer in the
 * given assembly is added, and receive endpoints are created for them with kebab-case names on the
 * given broker host.
 */
using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
namespace QuareVo.Messaging.Extensions;
public static class MassTransitExtensions
{
   public static void AddMassTransitWithRabbitMQ(this IServiceCollection services, string? rabbitMqHost, Assembly assembly)
   {
      // Only null is rejected here, and it throws before anything is registered; an empty string
      // passes on to Host.
      if (rabbitMqHost is null)
      {
         throw new ArgumentNullException(nameof(rabbitMqHost), "Missing Rabbit MQ configuration (message broker)");
      }
      services.AddMassTransit(busConfigurator =>
      {
         busConfigurator.SetKebabCaseEndpointNameFormatter();
         busConfigurator.AddConsumers(assembly);
         busConfigurator.UsingRabbitMq((context, busFactoryConfigurator) =>
         {
            busFactoryConfigurator.Host(rabbitMqHost);
            busFactoryConfigurator.ConfigureEndpoints(context);
         });
      });
   }
}
