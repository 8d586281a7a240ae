/*
 * Turns a registration event into a new user row through UserService, which retries the insert up
 * to ten times. The workspace count starts at zero, last login is empty, and the repository sets
 * the registration date.
 */
using MassTransit;
using QuareVo.Messaging.Events;

using UserService.Persistence;

namespace UserService.Consumers;

public class UserRegisteredConsumer(UserService.Services.UserService service)
    : IConsumer<UserRegisteredEvent>
{
    public async Task Consume(ConsumeContext<UserRegisteredEvent> context)
    {
        User user = new()
        {
            Id = context.Message.UserId,
            Name = context.Message.Name,
            Email = context.Message.Email,
            Description = context.Message.Description,
        };

        await service.CreateUserAsync(user);
    }
}
