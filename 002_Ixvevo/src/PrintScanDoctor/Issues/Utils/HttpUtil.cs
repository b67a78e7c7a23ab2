/*
 * Gives the diagnostics code blocking and async helpers for reaching a networked device: ICMP
 * reachability checks, HTTPS GETs that return the body as text, parsing of a status XML reply, and
 * a bodiless HTTPS POST. The GET path runs through ReadXmlDataAsync, which the blocking wrapper,
 * the discovery-tree check and the status query all call, and which reports request failures as an
 * "ERROR:[...]" string instead of throwing. Each request builds its own HttpClient from
 * GetHttpClient and disposes it afterwards, so no client state is shared between calls. Blocking
 * wrappers run the async work on the thread pool and wait on it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml;
using Ixvevo.PrintScanDoctor.Enums;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    class HttpUtil
    {
        /// <summary>
        /// Retries the single-host Ping, which itself sends up to three echo requests per attempt.
        /// With maxRetries = 2 and a host that never answers, that is up to six echo requests and
        /// two 500 ms pauses. A maxRetries of zero or less returns false without sending anything.
        /// </summary>
        public static bool Ping(string ipOrHostName, int maxRetries)
        {
            LoggerUtil.LogEntry(" ipOrHostName=" + ipOrHostName + ", maxRetries=" + maxRetries);

            bool isPinging = false;
            for (int i = 0; i < maxRetries; i++)
            {
                isPinging = Ping(ipOrHostName);
                if (isPinging)
                    break;

                // Blocks the calling thread for 500 ms after each failed attempt, including the
                // last one.
                Task.Run(async () => { await Task.Delay(500); }).Wait();
            }

            LoggerUtil.LogExit("isPinging=" + isPinging);
            return isPinging;
        }

        /// <summary>
        /// Sends up to three echo requests, using a fresh Ping each time, and returns true at the
        /// first Success reply.
        /// </summary>
        public static bool Ping(string ipOrHostName)
        {
            LoggerUtil.LogEntry("ipOrHostName=" + ipOrHostName);

            bool isPinging = false;

            // A null or empty host returns false straight away, skipping the exit log.
            if (string.IsNullOrEmpty(ipOrHostName))
            {
                return isPinging;
            }

            try
            {
                int gg = 3;
                while (gg-- > 0)
                {
                    LoggerUtil.LogInfo("Before ping call..");
                    using (Ping ping = new Ping())
                    {
                        PingReply reply = ping.Send(ipOrHostName);
                        LoggerUtil.LogInfo("After Ping call : " + reply.Status);
                        if (reply.Status == IPStatus.Success)
                        {
                            isPinging = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from Send, such as a name that cannot be resolved, ends all
                // remaining tries; the method then reports false.
                LoggerUtil.LogException(e, "");
            }

            LoggerUtil.LogExit("isPinging=" + isPinging);
            return isPinging;
        }

        /// <summary>
        /// Blocking form of ReadXmlDataAsync. A null or empty uri gives an empty string here,
        /// whereas the async method would return an error text. Any other result, including an
        /// "ERROR:[...]" string, is passed through unchanged.
        /// </summary>
        public static string ReadXmlData(string uri)
        {
            LoggerUtil.LogEntry("uri=" + uri);

            string xmlData = "";

            if (string.IsNullOrEmpty(uri))
            {
                return xmlData;
            }

            // Running the async read on the thread pool and waiting on it keeps the await
            // continuations off the caller's synchronization context while the caller blocks.
            Task.Run(async () => { xmlData = await ReadXmlDataAsync(uri); }).Wait();
            LoggerUtil.LogExit("result=" + xmlData?.Length);

            return xmlData;
        }

        /// <summary>
        /// Returns the response body for a 2xx reply. Any failure comes back as text instead,
        /// including a non-success status that EnsureSuccessStatusCode turns into an exception, so
        /// callers must inspect the content rather than catch.
        /// </summary>
        public static async Task<string> ReadXmlDataAsync(string uri)
        {
            LoggerUtil.LogEntry("uri=" + uri);

            string sdata = null;

            if (string.IsNullOrEmpty(uri))
            {
                return "ERROR: Null Uri";
            }

            var httpLink = new Uri(uri);
            HttpClient httpClient = null;
            try
            {
                httpClient = GetHttpClient();
                HttpResponseMessage httpresponse = new HttpResponseMessage();
                httpresponse = await httpClient.GetAsync(httpLink);
                httpresponse.EnsureSuccessStatusCode();
                sdata = await httpresponse.Content.ReadAsStringAsync();
            }
            catch (Exception exe)
            {
                // HResult is written as hexadecimal two's complement, so an HResult of -1 appears
                // as "ERROR:[FFFFFFFF][message]".
                sdata = "ERROR:[" + exe.HResult.ToString("X") + "][" + exe.Message + "]";
                LoggerUtil.LogException(exe, "");
            }
            finally
            {
                // The client is created per call and disposed here whether or not the request
                // succeeded.
                httpClient?.Dispose();
                httpClient = null;
            }

            LoggerUtil.LogExit("XMLDataLength = [" + sdata?.Length + "]");
            return sdata;
        }

        //Added hard https 
        public static async Task<ICCStatusResponse> GetIccStatusAsync(string uri)
        {
            // The result starts as Failed and becomes Success only when a non-blank State is read.
            LoggerUtil.LogEntry("uri=" + uri);
            var iccResponse = new ICCStatusResponse();
            iccResponse.apiResultCode = ICCResponseCode.Failed.ToString();

            if (string.IsNullOrEmpty(uri))
            {
                return iccResponse;
            }
            // The caller passes host and path without a scheme, and https is always prepended.
            uri = "https://" + uri;

            string result = null;

            try
            {
                result = await ReadXmlDataAsync(uri);

                // An error string from ReadXmlDataAsync is not XML, so LoadXml throws. The catch
                // below then reports FailedInternalError with the parser's message rather than the
                // original HTTP error.
                if (!string.IsNullOrEmpty(result))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(result);
                    // Only direct children of the root element are examined. They are matched by
                    // local name, so any namespace prefix is ignored, and if a name repeats, the
                    // last non-empty value wins.
                    foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                    {
                        if (node.LocalName == "State" && !string.IsNullOrEmpty(node.InnerText))
                        {
                            iccResponse.iccStatus = node.InnerText;
                        }

                        if (node.LocalName == "ErrorDetails" && !string.IsNullOrEmpty(node.InnerText))
                        {
                            iccResponse.failureReason = node.InnerText;
                        }
                    }
                    // A reply with only ErrorDetails keeps the initial Failed code but still
                    // carries the failure reason.
                    if (!string.IsNullOrWhiteSpace(iccResponse.iccStatus))
                    {
                        iccResponse.apiResultCode = ICCResponseCode.Success.ToString();
                    }
                }
            }
            catch (Exception exe)
            {
                iccResponse.apiResultCode = ICCResponseCode.FailedInternalError.ToString();
                result = "ERROR:[" + exe.HResult.ToString("X") + "][" + exe.Message + "]";
                iccResponse.apiFailureErrorContext = result;
                LoggerUtil.LogException(exe, "");
            }
            finally
            {
                // An internal error set above is kept; otherwise a reply with neither state nor
                // details is a failure.
                if (string.IsNullOrEmpty(iccResponse.iccStatus) && string.IsNullOrEmpty(iccResponse.failureReason)
                    && iccResponse.apiResultCode != ICCResponseCode.FailedInternalError.ToString())
                {
                    iccResponse.apiResultCode = ICCResponseCode.Failed.ToString();
                }
                LoggerUtil.LogExit("xmlData=" + result);
            }

            return iccResponse;
        }

        /// <summary>
        /// Fetches the device's discovery tree over HTTPS and reports whether resourceXml occurs
        /// anywhere in the raw text, using a plain substring search rather than an XML lookup. An
        /// empty host returns false without the exit log.
        /// </summary>
        internal static bool IsLedmUriSupported(string ipOrHostName, string resourceXml)
        {
            LoggerUtil.LogEntry("ipOrHostName=" + ipOrHostName + ", resourceXml=" + resourceXml);
            bool isUriSupported = false;

            if (string.IsNullOrEmpty(ipOrHostName))
            {
                return isUriSupported;
            }

            string xmlData = "";
            string uri = "https://" + ipOrHostName + "/DevMgmt/DiscoveryTree.xml";

            Task.Run(async () => { xmlData = await ReadXmlDataAsync(uri); }).Wait();

            if (!string.IsNullOrEmpty(xmlData) && xmlData.Contains(resourceXml))
            {
                isUriSupported = true;
            }

            LoggerUtil.LogExit("isUriSupported=" + isUriSupported);
            return isUriSupported;
        }

        internal static bool IsICCUriSupported(string ipOrHostName)
        {
            LoggerUtil.LogEntry("ipOrHostName=" + ipOrHostName);

            bool isICCUriSupported = false;

            // ICC support is taken to mean that the discovery tree lists the utilities manifest
            // path.
            isICCUriSupported = IsLedmUriSupported(ipOrHostName, "/Utilities/UtilitiesManifest.xml");

            LoggerUtil.LogExit("isICCUriSupported=" + isICCUriSupported);
            return isICCUriSupported;
        }

        internal static async Task<int> PostDataAsync(String data, string requestUri)
        {

            HttpClient httpClient = null;
            int StatusCode = 0;
            try
            {
                var uri = new Uri("https://" + requestUri + data);
                httpClient = GetHttpClient();
                var httpPostResponse = await httpClient.PostAsync(uri, null);

                // get response body, although we don't actually use it...
                String responseBodyAsText = await httpPostResponse.Content.ReadAsStringAsync();
                StatusCode = (int)httpPostResponse.StatusCode;
                if (httpPostResponse.IsSuccessStatusCode)
                {
                    LoggerUtil.LogInfo("Post response got successfully.");
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "");
            }
            finally
            {
                // Disposed per call, as in ReadXmlDataAsync.
                httpClient?.Dispose();
                httpClient = null;
            }
            return StatusCode;
        }

        private static HttpClient GetHttpClient()
        {
            // Devices answer with self-signed certificates, so this client's own handler accepts
            // them; the check of every other connection in the process stays as it is.
            return new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (message, cer, ch, eex) => true });
        }
    }
}
