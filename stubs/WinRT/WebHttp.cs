// Stand-in for the WinRT namespaces Windows.Web.Http and .Filters, which Mono does not have:
// only what the library calls. Requests are handed on to System.Net.Http.
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.Web.Http.Filters;

namespace Windows.Web.Http
{
    public enum HttpCompletionOption
    {
        ResponseContentRead,
        ResponseHeadersRead
    }

    /// <summary>Where a response came from; without a cache it is always the network.</summary>
    public enum HttpResponseMessageSource
    {
        None,
        Cache,
        Network
    }

    public sealed class HttpMethod
    {
        private HttpMethod(string method)
        {
            Method = method;
        }

        public static HttpMethod Get { get; } = new HttpMethod("GET");

        public string Method { get; }
    }

    public sealed class HttpRequestMessage
    {
        public HttpRequestMessage(HttpMethod method, Uri uri)
        {
            Method = method;
            RequestUri = uri;
        }

        public HttpMethod Method { get; }

        public Uri RequestUri { get; }
    }

    /// <summary>A response's body.</summary>
    public interface IHttpContent
    {
        IAsyncOperation<string> ReadAsStringAsync();

        IAsyncOperation<IInputStream> ReadAsInputStreamAsync();
    }

    public sealed class HttpResponseMessage : IDisposable
    {
        private readonly System.Net.Http.HttpResponseMessage response;

        internal HttpResponseMessage(System.Net.Http.HttpResponseMessage response)
        {
            this.response = response;
            Content = new HttpContent(response.Content);
        }

        public bool IsSuccessStatusCode => response.IsSuccessStatusCode;

        public HttpResponseMessageSource Source => HttpResponseMessageSource.Network;

        public IHttpContent Content { get; }

        public void Dispose()
        {
            response.Dispose();
        }

        private sealed class HttpContent : IHttpContent
        {
            private readonly System.Net.Http.HttpContent content;

            internal HttpContent(System.Net.Http.HttpContent content)
            {
                this.content = content;
            }

            public IAsyncOperation<string> ReadAsStringAsync()
            {
                return new AsyncOperation<string>(content.ReadAsStringAsync());
            }

            public IAsyncOperation<IInputStream> ReadAsInputStreamAsync()
            {
                return new AsyncOperation<IInputStream>(content.ReadAsStreamAsync().ContinueWith(t => (IInputStream)new InputStream(t.Result)));
            }
        }
    }

    /// <summary>Sends requests through System.Net.Http with the filter's cache and cookie
    /// settings.</summary>
    public sealed class HttpClient : IDisposable
    {
        private readonly System.Net.Http.HttpClient client;
        private readonly HttpBaseProtocolFilter filter;

        public HttpClient() : this(new HttpBaseProtocolFilter())
        {
        }

        public HttpClient(IHttpFilter filter)
        {
            this.filter = (HttpBaseProtocolFilter)filter;
            client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { UseCookies = this.filter.CookieUsageBehavior != HttpCookieUsageBehavior.NoCookies });
        }

        public IAsyncOperation<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request, HttpCompletionOption completionOption)
        {
            var message = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(request.Method.Method), request.RequestUri);
            if (filter.CacheControl.ReadBehavior == HttpCacheReadBehavior.NoCache)
            {
                message.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
            }
            var option = completionOption == HttpCompletionOption.ResponseHeadersRead
                ? System.Net.Http.HttpCompletionOption.ResponseHeadersRead
                : System.Net.Http.HttpCompletionOption.ResponseContentRead;
            return new AsyncOperation<HttpResponseMessage>(client.SendAsync(message, option).ContinueWith(t => new HttpResponseMessage(t.Result)));
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}

namespace Windows.Web.Http.Filters
{
    public enum HttpCacheReadBehavior
    {
        Default,
        MostRecent,
        OnlyFromCache,
        NoCache
    }

    public enum HttpCacheWriteBehavior
    {
        Default,
        NoCache
    }

    public enum HttpCookieUsageBehavior
    {
        Default,
        NoCookies
    }

    /// <summary>A stage requests pass through.</summary>
    public interface IHttpFilter
    {
    }

    public sealed class HttpCacheControl
    {
        public HttpCacheReadBehavior ReadBehavior { get; set; }

        public HttpCacheWriteBehavior WriteBehavior { get; set; }
    }

    /// <summary>The settings of the protocol stage: cache and cookies.</summary>
    public sealed class HttpBaseProtocolFilter : IHttpFilter
    {
        public HttpCacheControl CacheControl { get; } = new HttpCacheControl();

        public HttpCookieUsageBehavior CookieUsageBehavior { get; set; }
    }
}

namespace Windows.Storage.Streams
{
    /// <summary>A stream to read from.</summary>
    public interface IInputStream
    {
        System.IO.Stream AsStreamForRead();
    }

    internal sealed class InputStream : IInputStream
    {
        private readonly System.IO.Stream stream;

        internal InputStream(System.IO.Stream stream)
        {
            this.stream = stream;
        }

        public System.IO.Stream AsStreamForRead()
        {
            return stream;
        }
    }
}
