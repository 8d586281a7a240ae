/*
 * Event for a new registration, carrying the user's id, name, email and verification code.
 */
namespace QuareVo.Messaging.Events
{
    /// <summary>
    /// The constructor takes email before name, which is not the order the properties are declared
    /// in.
    /// </summary>
    public class UserRegisteredEvent(int userId, string email, string name, string verificationCode) : BaseEvent
    {
        public int UserId { get; init; } = userId;
        public string Name { get; init; } = name;
        public string Email { get; init; } = email;
        public string VerificationCode { get; init; } = verificationCode;
        public string? Description { get; init; }
    }
}
