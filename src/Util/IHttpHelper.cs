/*
 * Downloads a URL as text.
 */
using System.Threading.Tasks;

namespace Com.Lego.Flipper.Windows.Util
{
    public interface IHttpHelper
    {
        Task<HttpResponse<string>> DownloadFile(string url, int timeoutSec);
    }
}
