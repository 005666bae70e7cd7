/*
 * Holds the persistence key under which host resolver domains are stored.
 */
namespace ObroRia.Services.Interfaces
{
    internal static class HostResolverPersistenceKey
    {
        public static readonly string Domains = "host_resolver_domains";
    }
}
