/*
 * Has UserService add one to the owner's workspace count in the database; an unknown owner is
 * ignored.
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
        await service.IncrementWorkspacesCountAsync(context.Message.OwnerId);
    }
}
