/*
 * Wraps an inner HTTP handler, times each request and passes one line per request to the supplied
 * log delegate. On success the line gives status, method, URI and elapsed milliseconds; on failure
 * it gives the exception type and message.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IxneNia.Shared.Http
{
    /// <summary>
    /// Простой DelegatingHandler, который логирует факт каждого HTTP-запроса
    /// и его статус-код через переданный делегат логирования.
    /// </summary>
    public sealed class HttpLoggingHandler : DelegatingHandler
    {
        private readonly Action<string> _log;

        public HttpLoggingHandler(HttpMessageHandler innerHandler, Action<string> log)
            : base(innerHandler)
        {
            // A null delegate is rejected at construction, so SendAsync never has to check it.
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var started = DateTimeOffset.UtcNow;
            try
            {
                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var elapsed = (DateTimeOffset.UtcNow - started).TotalMilliseconds;

                // Any completed response, including 4xx and 5xx, is logged as a normal line; only
                // a thrown exception produces the ERROR form. The 0 format rounds elapsed time to
                // whole milliseconds.
                _log($"[HTTP] {(int)response.StatusCode} {request.Method} {request.RequestUri} ({elapsed:0} ms)");

                return response;
            }
            catch (Exception ex)
            {
                var elapsed = (DateTimeOffset.UtcNow - started).TotalMilliseconds;
                _log($"[HTTP] ERROR {request.Method} {request.RequestUri} ({elapsed:0} ms): {ex.GetType().Name} {ex.Message}");
                // Rethrows after logging and keeps the original stack trace.
                throw;
            }
        }
    }
}
