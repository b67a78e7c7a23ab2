/*
 * Fetches a URL over HTTPS and either returns the body as text or streams it into a file. Before
 * any request is sent, the URL is rewritten from ftp or http to https, and any other scheme is
 * rejected. The WinRT HttpClient calls run inside a thread-pool task that the caller blocks on.
 * The client is disposed in a finally block, and its cache and cookie settings depend on whether a
 * save path was given.
 */
using System;
using System.IO;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Microsoft.Win32.SafeHandles;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Windows.Web.Http;
using Windows.Foundation;
using Windows.Web.Http.Filters;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    static class PrinterFirmwareUpdateHelper
    {
        /// <summary>
        /// With an empty or whitespace saveFileLocation the body text is returned. Otherwise the
        /// body is written to that path and "" is returned.
        /// </summary>
        internal static string DownloadFile(string Url, string saveFileLocation = "")
        {
            LoggerUtil.LogEntry();
            string result = "";
            Uri resourceAddress = null;
            HttpClient httpClient = null;
            resourceAddress = ReplaceFtpToHttps(Url);
            try
            {
                // task.Wait blocks the calling thread. A failure inside the lambda reaches the
                // catch wrapped in an AggregateException, which is what gets rethrown.
                Task<string> task = Task.Run(async () =>
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, resourceAddress);
                    // The client is stored in the captured outer variable, so the finally block
                    // can dispose it after the task ends.
                    httpClient = GetHttpClient(saveFileLocation);

                    string content = "";
                    // ResponseHeadersRead completes once the headers arrive, which lets the file
                    // branch stream the body instead of buffering it whole.
                    var response = await httpClient.SendRequestAsync(request, HttpCompletionOption.ResponseHeadersRead).AsTask();
                    if (response.IsSuccessStatusCode)
                    {
                        LoggerUtil.LogInfo("**** Successfully got the result from " + response.Source.ToString());
                        if(string.IsNullOrWhiteSpace(saveFileLocation))
                        {
                            content = await response.Content.ReadAsStringAsync();
                        }
                        else
                        {
                            CommonUtil.TryDeleteFileFromTempDirectory(saveFileLocation);
                            using (var stream = (await response.Content.ReadAsInputStreamAsync()).AsStreamForRead())
                            using (var fs = new FileStream(saveFileLocation, FileMode.Create))
                                await stream.CopyToAsync(fs);
                        }
                    }
                    else
                    {
                        // A non-success status becomes an exception, which reaches the caller
                        // through Wait and the rethrow.
                        throw new Exception("ResponseHeadersRead failed");
                    }
                    return content;
                });
                task.Wait();
                result = task.Result;
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                httpClient?.Dispose();
                httpClient = null;
            }
            LoggerUtil.LogExit();

            return result;
        }

        private static HttpClient GetHttpClient(string saveFileLocation)
        {
            HttpClient httpClient = null;
            if (string.IsNullOrWhiteSpace(saveFileLocation))
            {
                var filter = new HttpBaseProtocolFilter();
                // Text downloads bypass the HTTP cache and send no cookies, so each call reads the
                // server's current content.
                filter.CacheControl.ReadBehavior = HttpCacheReadBehavior.NoCache;
                filter.CacheControl.WriteBehavior = HttpCacheWriteBehavior.NoCache;
                filter.CookieUsageBehavior = HttpCookieUsageBehavior.NoCookies;
                httpClient = new HttpClient(filter);
            }
            else
            {
                httpClient = new HttpClient();
            }
            return httpClient;
        }

        private static Uri ReplaceFtpToHttps(string Url)
        {
            Url = Url.Replace("ftp:", "https:");
            if (!Uri.TryCreate(Url.Trim(), UriKind.Absolute, out Uri resultUri))
            {
                throw new Exception("Url conversion failed");
            }
            else if (resultUri.Scheme == Uri.UriSchemeHttp)
            {
                var uriBuilder = new UriBuilder(resultUri) { Scheme = Uri.UriSchemeHttps };
                if (resultUri.IsDefaultPort)
                {
                    uriBuilder.Port = -1;
                }
                resultUri = uriBuilder.Uri;
            }

            if (resultUri.Scheme != Uri.UriSchemeHttps)
            {
                throw new Exception("Scheme is not https");
            }
            return resultUri;
        }
    }
}
