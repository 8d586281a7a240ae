/*
 * Records a login by setting LastLogin on the stored user and saving it through the repository
 * directly, so the update is tried once; unknown ids are ignored.
 */
using MassTransit;
using QuareVo.Messaging.Events;
using UserService.Persistence;

namespace UserService.Consumers;

public class UserLoggedInConsumer(UserRepository repository)
    : IConsumer<UserLoggedInEvent>
{
    public async Task Consume(ConsumeContext<UserLoggedInEvent> context)
    {
        var user = await repository.GetUserByIdAsync(context.Message.UserId);

        if (user == null) return;

        user.LastLogin = context.Message.CreatedDateTime;

        await repository.UpdateUserAsync(user);
    }
}
