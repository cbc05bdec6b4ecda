/*
 * Downloads a URL as a string through one shared HttpClient. It enforces a timeout by blocking on
 * the request task, and wraps the status, success flag and body in an HttpResponse.
 */
using System;
using System.Net.Http;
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
            var task = _httpClient.GetAsync(url);
            // WaitAny blocks the calling thread for up to timeoutSec seconds and returns -1 on
            // timeout; the request itself is not cancelled. A failed request makes task.Result
            // throw an AggregateException. A non-success status still returns normally, with
            // Contents null.
            if (Task.WaitAny(new Task[] { task }, TimeSpan.FromSeconds(timeoutSec)) < 0)
            {
                throw new TimeoutException();
            }

            var response = task.Result;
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
