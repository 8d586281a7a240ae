/*
 * Event linking a user to the workspace whose invitation they accepted.
 */
namespace QuareVo.Messaging.Events.Workspace
{
   public class WorkspaceInvitationAcceptedEvent(int userId, int workspaceId) : BaseEvent
   {
      public int UserId { get; set; } = userId;
      public int WorkspaceId { get; set; } = workspaceId;
   }
}
