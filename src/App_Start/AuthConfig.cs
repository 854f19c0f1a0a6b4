namespace LantaRex
{
    public static class AuthConfig
    {
        // The site has no sign-in pages, so no external sign-in provider is registered.
        public static void RegisterOpenAuth()
        {
        }
    }
}
