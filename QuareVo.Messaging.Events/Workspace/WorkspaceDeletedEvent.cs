/*
 * Event for a deleted workspace and its member user ids. It does not derive from BaseEvent, so it
 * has no Guid Id or timestamp.
 */
namespace QuareVo.Messaging.Events.Workspace
{
    public class WorkspaceDeletedEvent(int id, IEnumerable<int> userIds)
    {
        public int Id { get; } = id;
        public IEnumerable<int> UserIds { get; } = userIds;
    }
}
