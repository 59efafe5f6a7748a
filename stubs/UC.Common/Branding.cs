// Stand-in for the host framework: the branding settings, set by the host.
namespace UC.Common.Branding
{
    public static class Branding
    {
        public static class Login
        {
            public static readonly BrandingValue<string> WebsocketServer = new BrandingValue<string>();
        }
    }

    public class BrandingValue<T>
    {
        public T Value { get; set; }
    }
}
