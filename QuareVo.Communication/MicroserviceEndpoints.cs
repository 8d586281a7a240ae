/*
 * Builds lookup addresses from two fixed base addresses; for example, GetUserById(7) appends
 * /api/user/7 to AuthService.
 */
namespace QuareVo.Communication;

public static class MicroserviceEndpoints
{
    public const string AuthService = "http://auth_service:5296";
    public const string FileService = "http://file_service:5298";

    public class UserService
    {
        public static string GetUserById(int id) => $"{AuthService}/api/user/{id}";
        /// <summary>
        /// The email is escaped, so it stays one path segment whatever characters it holds.
        /// </summary>
        public static string GetUserByEmail(string email) => $"{AuthService}/api/user/email/{Uri.EscapeDataString(email)}";
    }

    public class WorkspaceService
    {
        public static string GetWorkspaceById(int id) => $"{FileService}/api/workspace/{id}";
    }
}
