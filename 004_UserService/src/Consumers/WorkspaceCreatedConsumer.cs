/*
 * Adds one to the owner's workspace count by reading the user, incrementing the count in memory
 * and saving every column back; an unknown owner is ignored.
 */
using MassTransit;
using QuareVo.Messaging.Events.Workspace;

using UserService.Persistence;

namespace UserService.Consumers;

public class WorkspaceCreatedConsumer(UserService.Services.UserService service)
    : IConsumer<WorkspaceCreatedEvent>
{
    public async Task Consume(ConsumeContext<WorkspaceCreatedEvent> context)
    {
        var user = await service.GetUserByIdAsync(context.Message.OwnerId);

        if (user == null) return;

        user.InTotalWorkspaces += 1;

        await service.UpdateUserAsync(user);
    }
}
