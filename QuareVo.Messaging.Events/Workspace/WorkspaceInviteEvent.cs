/*
 * Event for a workspace invitation sent to an email address, recording the inviting user's id and
 * an invitation token.
 */
namespace QuareVo.Messaging.Events.Workspace
{
    public class WorkspaceInviteEvent(int workspaceId, string email, int invitedByUserId, Guid token) : BaseEvent
    {
        public int WorkspaceId { get; set; } = workspaceId;
        public string Email { get; set; } = email;
        public int InvitedByUserId { get; set; } = invitedByUserId;
        /// <summary>
        /// This token belongs to the invitation and is separate from the event's own Id.
        /// </summary>
        public Guid Token { get; set; } = token;
    }
}
