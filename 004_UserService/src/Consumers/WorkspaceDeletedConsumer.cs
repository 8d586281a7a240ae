/*
 * Lowers the owner's workspace count by one but not below zero, so 3 becomes 2 and 0 stays 0. The
 * whole row is then saved back; an unknown owner is ignored.
 */
using MassTransit;
using QuareVo.Messaging.Events.Workspace;

using UserService.Persistence;

namespace UserService.Consumers;

public class WorkspaceDeletedConsumer(UserService.Services.UserService service)
    : IConsumer<WorkspaceDeletedEvent>
{
    public async Task Consume(ConsumeContext<WorkspaceDeletedEvent> context)
    {
        var user = await service.GetUserByIdAsync(context.Message.OwnerId);

        if (user == null) return;

        user.InTotalWorkspaces = Math.Max(user.InTotalWorkspaces - 1, 0);

        await service.UpdateUserAsync(user);
    }
}
