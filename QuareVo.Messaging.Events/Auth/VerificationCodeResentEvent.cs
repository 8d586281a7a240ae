/*
 * Event carrying an email address and the verification code to send to it again.
 */
namespace QuareVo.Messaging.Events.Auth;
public class VerificationCodeResentEvent(string email, string verificationCode) : BaseEvent
{
    public string Email { get; init; } = email;
    public string VerificationCode { get; init; } = verificationCode;
}
