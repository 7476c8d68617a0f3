/*
 * Holds the settable API base address used by the Auth, Email and Log calls.
 */
namespace OblaTra.Client
{
    public static class Config
    {
        public static string UrlBaseApi { get; set; } = "https://api.example/";

    }
}
