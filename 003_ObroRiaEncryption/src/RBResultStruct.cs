/*
 * Holds a native call's status code and its decoded text body.
 */
namespace ObroRia.Encryption
{
    public struct RBResultStruct
    {
        public int code;
        public string body;
    }
}
