/*
 * Downloads a URL as a string through one shared HttpClient. It enforces a timeout by cancelling
 * the request, and wraps the status, success flag and body in an HttpResponse.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Lego.Flipper.Windows.Util
{
    /// <summary>
    /// Simple wrapper around HttpClient. Note that we should not dispose _httpClient:
    /// the HttpClient does internal connection pooling, so it is better to reuse the
    /// same instance as much as possible for optimal behavior in .Net Core.
    /// </summary>
    public class DefaultHttpHelper : IHttpHelper
    {
        private readonly HttpClient _httpClient = new HttpClient();

        public async Task<HttpResponse<string>> DownloadFile(string url, int timeoutSec)
        {
            // The request is awaited, not waited on, and cancelled after timeoutSec seconds, which
            // throws a TimeoutException. A failed request throws. A non-success status still
            // returns normally, with Contents null.
            HttpResponseMessage response;
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSec)))
            {
                try
                {
                    response = await _httpClient.GetAsync(url, cts.Token);
                }
                catch (OperationCanceledException) when (cts.IsCancellationRequested)
                {
                    throw new TimeoutException();
                }
            }
            var downloadResponse = new HttpResponse<string>
            {
                Success = response.IsSuccessStatusCode,
                StatusCode = (int)response.StatusCode,
                Contents = response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null
            };
            return downloadResponse;
        }
    }
}
