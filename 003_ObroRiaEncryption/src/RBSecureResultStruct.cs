/*
 * Holds a status code with the body kept as DisposableString.
 */
using ObroRia.Common;

namespace ObroRia.Encryption
{
    public struct RBSecureResultStruct
    {
        public int code;
        public DisposableString body;
    }
}
