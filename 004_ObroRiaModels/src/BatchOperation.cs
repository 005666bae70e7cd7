/*
 * Generic envelopes for one operation in a batch: a request names a method and a route, and a
 * response carries a status code. Each holds an id and a body of type T that is serialized as is.
 */
using Newtonsoft.Json;

namespace ObroRia.Models
{
    public class BatchOperationRequest<T>
    {
        [JsonProperty("id")] public string Id { get; private set; }
        [JsonProperty("method")] public string Method { get; private set; }
        /// <summary>
        /// The route is written under the JSON key "to" here, but the response type below reads it
        /// from "from".
        /// </summary>
        [JsonProperty("to")] public string Route { get; private set; }
        [JsonProperty("body")] public T Body { get; private set; }

        public BatchOperationRequest(string id, string method, string route, T body)
        {
            Id = id;
            Method = method;
            Route = route;
            Body = body;
        }
    }

    public class BatchOperationResponse<T>
    {
        [JsonProperty("id")] public string Id { get; private set; }
        /// <summary>
        /// Status is a plain int, and no range is checked.
        /// </summary>
        [JsonProperty("status")] public int Status { get; private set; }
        [JsonProperty("from")] public string Route { get; private set; }
        [JsonProperty("body")] public T Body { get; private set; }

        public BatchOperationResponse(string id, int status, string route, T body)
        {
            Id = id;
            Status = status;
            Route = route;
            Body = body;
        }
    }
}
