/*
 * Hands the deleted workspace's user ids to UserService, which lowers each one's workspace count
 * by one but not below zero, so 3 becomes 2 and 0 stays 0; unknown ids are ignored.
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
        await service.DecrementWorkspacesCountAsync(context.Message.UserIds);
    }
}
