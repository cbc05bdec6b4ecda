namespace Com.Lego.Flipper.Windows.Util
{
    /// <summary>
    /// Simple helper class to wrap up HTTP response.
    /// </summary>
    /// <typeparam name="T">Type of the downloaded contents</typeparam>
    public class HttpResponse<T>
    {
        /// <summary>
        /// Returns true for successful downloads.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Returns the actual HTTP status code (e.g. 200 = OK).
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Returns downloaded contents (unless canceled/timed out).
        /// </summary>
        public T Contents { get; set; }
    }
}
