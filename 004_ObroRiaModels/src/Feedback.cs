using Newtonsoft.Json;

namespace ObroRia.Models
{
    /// <summary>A problem report sent to the server, with the log appended by the user.</summary>
    public class Feedback
    {
        public Feedback(string feedbackBody)
        {
            FeedbackBody = feedbackBody;
        }

        [JsonProperty("feedback")] public string FeedbackBody { get; }
    }
}
