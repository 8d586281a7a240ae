/*
 * The one HttpClient that MSHttpClient sends through.
 */
namespace QuareVo.Communication;

public static class Constants
{
    public static class Http
    {
        public static readonly HttpClient HttpClient = new();
    }
}
