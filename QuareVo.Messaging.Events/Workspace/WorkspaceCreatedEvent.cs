/*
 * Event for a newly created workspace and its owner's user id.
 */
namespace QuareVo.Messaging.Events.Workspace
{
    public class WorkspaceCreatedEvent(int id, int ownerId) : BaseEvent
    {
        /// <summary>
        /// This int Id hides BaseEvent's Guid Id when the event is accessed through this type.
        /// </summary>
        public int Id { get; set; } = id;
        public int OwnerId { get; set; } = ownerId;
    }
}
