/*
 * Account-creation event whose type is fixed to AccountCreated; callers supply only the platform
 * and client version details.
 */
namespace ObroRia.Models.Hivemind.Events
{
    public class HivemindAccountCreatedEvent : HivemindEvent
    {
        public HivemindAccountCreatedEvent(string platformVersion, string clientType, string clientVersion) : base(EventType.AccountCreated, platformVersion, clientType, clientVersion)
        {
        }
    }
}
