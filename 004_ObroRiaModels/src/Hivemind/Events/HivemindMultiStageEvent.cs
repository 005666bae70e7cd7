using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObroRia.Models.Hivemind.Events
{
    /// <summary>One flow made of timed stages, sent as a single event when the flow ends.</summary>
    public class HivemindMultiStageEvent : HivemindEvent
    {
        public HivemindMultiStageEvent(string eventType, string platformVersion, string clientType, string clientVersion) : base(eventType, platformVersion, clientType, clientVersion)
        {
        }

        [JsonProperty("events")] public List<Stage> Events { get; } = new List<Stage>();

        public void AddEvent(DateTime startTimestamp, DateTime endTimestamp, string stage, string status)
        {
            Events.Add(new Stage(startTimestamp, endTimestamp, stage, status));
        }

        public void ClearEvents()
        {
            Events.Clear();
        }

        public class Stage
        {
            public Stage(DateTime startTimestamp, DateTime endTimestamp, string name, string status)
            {
                StartTimestamp = startTimestamp;
                EndTimestamp = endTimestamp;
                Name = name;
                Status = status;
            }

            [JsonProperty("startTimestamp")] public DateTime StartTimestamp { get; }
            [JsonProperty("endTimestamp")] public DateTime EndTimestamp { get; }
            [JsonProperty("stage")] public string Name { get; }
            [JsonProperty("status")] public string Status { get; }
        }
    }
}
