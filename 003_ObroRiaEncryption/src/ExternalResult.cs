/*
 * Pairs a native status code with a pointer to native result text.
 */
namespace ObroRia.Encryption
{
    public struct ExternalResult
    {
        public int code;
        public unsafe void* result;
    }
}
