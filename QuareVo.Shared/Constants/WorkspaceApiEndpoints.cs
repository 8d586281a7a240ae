/*
 * Routes of the workspace API.
 */
namespace QuareVo.Shared.Constants;

public static class WorkspaceApiEndpoints
{
    public static class Files
    {
        public const string UploadFile = "api/workspace/{workspaceId}/files";
    }
}
