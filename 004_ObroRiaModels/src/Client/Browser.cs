/*
 * Three browser names as compile-time string constants that are inlined into calling code.
 */
namespace ObroRia.Models.Client
{
    public static class Browser
    {
        public const string Chrome = "Chrome";
        public const string Firefox = "Firefox";
        public const string Edge = "Edge";
    }
}
