/*
 * Event carrying a newly registered user's id and the name of a workspace whose invitation matched
 * them.
 */
namespace QuareVo.Messaging.Events.Workspace
{
    public class WorkspaceInvitationMatchOnRegisterEvent(int userId, string workspaceName) : BaseEvent
    {
        public int UserId { get; set; } = userId;
        public string WorkspaceName { get; set; } = workspaceName;
    }
}
