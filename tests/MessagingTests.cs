/*
 * Checks AddMassTransitWithRabbitMQ with the broker named by RABBITMQ_HOST. Consumers found in
 * this test assembly must receive a published VerificationCodeResentEvent, and a null host must
 * throw ArgumentNullException.
 */
using MassTransit;
using Microsoft.Extensions.DependencyInjection;
using QuareVo.Messaging.Events.Auth;
using QuareVo.Messaging.Extensions;
using Xunit;

namespace Backend.Tests;

public class ResentCodeConsumer : IConsumer<VerificationCodeResentEvent>
{
    /// <summary>
    /// Static so the test can await the message without holding the consumer instance; TrySetResult
    /// keeps a repeated delivery from throwing.
    /// </summary>
    public static readonly TaskCompletionSource<VerificationCodeResentEvent> Received = new();

    public Task Consume(ConsumeContext<VerificationCodeResentEvent> context)
    {
        Received.TrySetResult(context.Message);
        return Task.CompletedTask;
    }
}

public class MessagingTests
{
    [Fact]
    public async Task AddMassTransitWithRabbitMQ_delivers_events_to_the_assemblys_consumers()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddMassTransitWithRabbitMQ(Environment.GetEnvironmentVariable("RABBITMQ_HOST"), typeof(MessagingTests).Assembly);
        await using var provider = services.BuildServiceProvider();
        var bus = provider.GetRequiredService<IBusControl>();
        await bus.StartAsync();
        try
        {
            await bus.Publish(new VerificationCodeResentEvent("ann@example.com", "123456"));

            // WaitAsync throws a TimeoutException after 30 seconds, so a lost message fails the
            // test instead of hanging it.
            var received = await ResentCodeConsumer.Received.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal("123456", received.VerificationCode);
        }
        finally
        {
            // Stopping in finally closes the bus even when the publish or an assertion fails.
            await bus.StopAsync();
        }
    }

    [Fact]
    public void AddMassTransitWithRabbitMQ_refuses_a_null_host() =>
        Assert.Throws<ArgumentNullException>(() => new ServiceCollection().AddMassTransitWithRabbitMQ(null, typeof(MessagingTests).Assembly));
}
