/*
 * Registered and injected by UserService; none of its members is called yet.
 */
namespace QuareVo.Shared.Encrypt;

public class PassGenerator;
