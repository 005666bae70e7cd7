/*
 * Tags a message part as header (0) or body (1).
 */
namespace ObroRia.Services.Interfaces.Internal
{
    public enum MessageType
    {
        Header = 0x00,
        Body = 0x01
    }
}
