/*
 * Event carrying the id of a user who logged in.
 */
namespace QuareVo.Messaging.Events
{
    public class UserLoggedInEvent(int userId) : BaseEvent
    {
        public int UserId { get; init; } = userId;
    }
}
