using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Logger = Umbrella.Common.Log.Logger;

namespace Umbrella.Common.Util.Http
{
    /// <summary>
    /// HTTP(S) transfers with the update server, the LightSolution server and the devices' web
    /// pages: file downloads (with progress), posts and image downloads.
    /// </summary>
    public class ServerCommunicator
    {
        private readonly Action<int> _progressPercentageAction;

        public ServerCommunicator() : this(null)
        {
        }

        /// <param name="progressPercentageAction">told the percentage done while a file downloads; may be null.</param>
        public ServerCommunicator(Action<int> progressPercentageAction)
        {
            _progressPercentageAction = progressPercentageAction;
        }

        /// <summary>Downloads url to destinationPath; false (and no file left) on any failure.</summary>
        public static bool DownLoadFile(string url, string destinationPath)
        {
            return DownLoadFile(url, destinationPath, null);
        }

        /// <summary>Downloads url to destinationPath through the proxy; false (and no file left) on any failure.</summary>
        public static bool DownLoadFile(string url, string destinationPath, IWebProxy proxy)
        {
            var result = new ServerCommunicator().DownloadFileAsync(url, destinationPath, CancellationToken.None, proxy).GetAwaiter().GetResult();
            return result == CallbackResult.Success;
        }

        /// <summary>
        /// Downloads url to destinationPath. Success, Cancelled when the token is cancelled, else
        /// ServerConnectionError; a partly written file is deleted.
        /// </summary>
        public async Task<CallbackResult> DownloadFileAsync(string url, string destinationPath, CancellationToken cancelToken, IWebProxy proxy)
        {
            try
            {
                using (var handler = HttpClientExtensions.CreateHandler(proxy))
                using (var client = new HttpClient(handler))
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancelToken).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.Error(LogCategory.Update, $"Download failed with status {(int)response.StatusCode}: {url}");
                        return CallbackResult.ServerConnectionError;
                    }
                    long? total = response.Content.Headers.ContentLength;
                    using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var output = File.Create(destinationPath))
                    {
                        var buffer = new byte[81920];
                        long done = 0;
                        int read, lastPercent = -1;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, cancelToken).ConfigureAwait(false)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read, cancelToken).ConfigureAwait(false);
                            done += read;
                            if (_progressPercentageAction != null && total > 0 && (int)(done * 100 / total.Value) != lastPercent)
                            {
                                lastPercent = (int)(done * 100 / total.Value);
                                _progressPercentageAction(lastPercent);
                            }
                        }
                    }
                }
                return CallbackResult.Success;
            }
            catch (OperationCanceledException)
            {
                Logger.Inform(LogCategory.Update, "Download cancelled: " + url);
                DeleteQuietly(destinationPath);
                return CallbackResult.Cancelled;
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Update, ex.Message);
                DeleteQuietly(destinationPath);
                return CallbackResult.ServerConnectionError;
            }
        }

        /// <summary>
        /// Posts content to url. Returns whether the server answered with a success status, and
        /// the response text (also on an error status; empty when the server was not reached).
        /// </summary>
        public async Task<(bool success, string response)> PostAsync(string url, string content, IWebProxy proxy, CancellationToken? token, string mediaType = "application/json")
        {
            try
            {
                using (var handler = HttpClientExtensions.CreateHandler(proxy))
                using (var client = new HttpClient(handler))
                using (var body = new StringContent(content ?? string.Empty, Encoding.UTF8, mediaType))
                using (var response = await client.PostAsync(url, body, token ?? CancellationToken.None).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return (response.IsSuccessStatusCode, text);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Update, $"Post to {url} failed: {ex.Message}");
                return (false, string.Empty);
            }
        }

        /// <summary>
        /// The bytes of an image on a device's web page; null when it can't be had.
        /// ignoreCertificateError accepts the device's own (self-signed) HTTPS certificate.
        /// </summary>
        public async Task<byte[]> DownloadAsyncByByteArrayForPngImageAsync(string url, IWebProxy proxy, CancellationToken? token, bool ignoreCertificateError)
        {
            try
            {
                using (var handler = HttpClientExtensions.CreateHandler(proxy))
                {
                    if (ignoreCertificateError)
                    {
                        handler.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                    }
                    using (var client = new HttpClient(handler))
                    using (var response = await client.GetAsync(url, token ?? CancellationToken.None).ConfigureAwait(false))
                    {
                        return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false) : null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Update, $"Image download from {url} failed: {ex.Message}");
                return null;
            }
        }

        private static void DeleteQuietly(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
