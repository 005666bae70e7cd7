/*
 * Groups two integer constants, visible only inside this assembly, for shared use.
 */
namespace ObroRia.Services
{
    internal static class ConstantDefinitions
    {
        public const int OpsLimit = 1572864;

        public const int MemLimit = 16777216; // 16mb
    }
}
