/*
 * Messages exchanged with a web extension. Each message names a command, a type, a destination and
 * a request id, and may carry a Position rectangle. JsonProperty is used without names, so the
 * JSON keys are the property names, and every value is set once by the constructor Json.NET uses.
 */
using Newtonsoft.Json;

namespace ObroRia.Models.WebExtension
{
    public class Position
    {
        [JsonProperty]
        public int Left { get; private set; }

        [JsonProperty]
        public int Top { get; private set; }

        [JsonProperty]
        public int Width { get; private set; }

        [JsonProperty]
        public int Height { get; private set; }

        /// <summary>
        /// Left plus Width, which is the rectangle's right edge; Left 10 and Width 200 give 210. It
        /// is computed on each read and never serialized.
        /// </summary>
        [JsonIgnore]
        public int AbsoluteLeft
        {
            get { return Width + Left; }
        }

        /// <summary>
        /// Top plus Height, which is the bottom edge; Top 30 and Height 20 give 50. Like
        /// AbsoluteLeft, it is not serialized.
        /// </summary>
        [JsonIgnore]
        public int AbsoluteTop
        {
            get { return Height + Top; }
        }

        [JsonConstructor]
        public Position(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }
    }

    public class Message
    {
        [JsonProperty]
        public string Command { get; private set; }

        [JsonProperty]
        public string Type { get; private set; }

        [JsonProperty]
        public string Destination { get; private set; }

        [JsonProperty]
        public string RequestId { get; private set; }

        [JsonProperty]
        public Position Position { get; private set; }

        [JsonConstructor]
        public Message(string command, string type, string destination, string requestId, Position position)
        {
            Command = command;
            Type = type;
            Destination = destination;
            RequestId = requestId;
            Position = position;
        }
    }
}
