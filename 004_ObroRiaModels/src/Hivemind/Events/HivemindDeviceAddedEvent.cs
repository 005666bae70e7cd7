namespace ObroRia.Models.Hivemind.Events
{
    public class HivemindDeviceAddedEvent : HivemindEvent
    {
        public HivemindDeviceAddedEvent(string platformVersion, string clientType, string clientVersion) : base(EventType.DeviceAdded, platformVersion, clientType, clientVersion)
        {
        }
    }
}
