/*
 * Wraps an inner HTTP handler to log each request before it is sent and each response after it
 * returns. Entries hold the method or status, URI and HTTP version, and report bodies only by
 * character count, never their content.
 */
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.HttpMessageHandlers
{
    internal class LoggingHttpMessageHandler : DelegatingHandler
    {
        private ILoggerService Logger { get; }

        public LoggingHttpMessageHandler(HttpMessageHandler innerHandler, ILoggerService logger)
            : base(innerHandler)
        {
            Logger = logger;
        }

        /// <summary>
        /// Request logging is awaited before sending, so an exception while reading the request
        /// body stops the request from going out.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            await LogRequestAsync(request);

            var response = await base.SendAsync(request, cancellationToken);

            await LogResponseAsync(response);

            return response;
        }

        private async Task LogRequestAsync(HttpRequestMessage request)
        {
            var sb = new StringBuilder();
            sb.Append("Http Request:").AppendLine();
            sb.Append(request.Method).Append(' ').Append(request.RequestUri).Append(" HTTP/").Append(request.Version).AppendLine();

            if (request.Content != null)
            {
                // ReadAsStringAsync buffers the content, so the body can still be read afterwards
                // when sending or by the caller.
                var body = await request.Content.ReadAsStringAsync();
                sb.Append($"Body: {body?.Length ?? 0} characters");
            }

            Logger.Log(sb.ToString());
        }

        private async Task LogResponseAsync(HttpResponseMessage response)
        {
            var sb = new StringBuilder();
            sb.Append("Http Response:").AppendLine();
            // RequestMessage can be null, in which case an empty line is written.
            sb.Append(response.RequestMessage?.RequestUri).AppendLine();
            sb.Append((int)response.StatusCode).Append(' ').Append(response.ReasonPhrase).Append(" HTTP/").Append(response.Version).AppendLine();

            if (response.Content != null)
            {
                var body = await response.Content.ReadAsStringAsync();
                sb.Append($"Body: {body?.Length ?? 0} characters");
            }

            Logger.Log(sb.ToString());
        }
    }
}
