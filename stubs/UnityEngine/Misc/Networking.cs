// Stand-in for Unity (UnityEngine.Networking): UnityWebRequest for file and loopback (127.0.0.1 / localhost) URLs only; any other host answers with a connection error. Unity is not on these machines; see README.
using System;
using System.IO;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);

        internal virtual bool Receive(byte[] bytes)
        {
            data = bytes;
            return true;
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override bool Receive(byte[] bytes)
        {
            base.Receive(bytes);
            var t = new Texture2D(2, 2);
            if (!t.LoadImage(bytes))
            {
                return false;
            }
            texture = t;
            return true;
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        internal void Complete() => Finish();
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request here times out after 30 seconds and then reports ConnectionError; Unity's
        /// timeout is zero by default, which sets no limit.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };

        // Runs the request to completion before returning: file reads and loopback calls are short.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            try
            {
                byte[] body = Fetch();
                if (body != null && downloadHandler != null && !downloadHandler.Receive(body))
                {
                    Fail(Result.DataProcessingError, "Failed to process the downloaded data");
                }
                else if (body != null)
                {
                    result = Result.Success;
                }
            }
            catch (Exception e) when (e is IOException || e is HttpRequestException || e is UnauthorizedAccessException || e is System.Threading.Tasks.TaskCanceledException)
            {
                Fail(Result.ConnectionError, e.Message);
            }
            operation.Complete();
            return operation;
        }

        private byte[] Fetch()
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                Fail(Result.ConnectionError, "Cannot resolve destination host");
                return null;
            }
            if (uri.IsFile)
            {
                if (!File.Exists(uri.LocalPath))
                {
                    responseCode = 404;
                    Fail(Result.ConnectionError, "Cannot connect to destination host");
                    return null;
                }
                responseCode = 200;
                return File.ReadAllBytes(uri.LocalPath);
            }
            if ((uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) || !uri.IsLoopback)
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host (only file and loopback URLs are served)");
                return null;
            }
            using var message = new HttpRequestMessage(new HttpMethod(method), uri);
            using HttpResponseMessage response = Http.Send(message);
            responseCode = (long)response.StatusCode;
            byte[] bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
            {
                Fail(Result.ProtocolError, $"HTTP/1.1 {responseCode} {response.ReasonPhrase}");
                return null;
            }
            return bytes;
        }

        private void Fail(Result failure, string message)
        {
            result = failure;
            error = message;
        }

        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}
