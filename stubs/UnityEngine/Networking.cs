// Stand-in for Unity's engine: UnityWebRequest, sending real HTTP in the background and finishing on the frame loop (headless).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] payload;
        public string contentType { get; set; }
        public byte[] data => payload;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class DownloadHandler
    {
        internal byte[] received;
        public byte[] data => received;
        public string text => received == null ? null : Encoding.UTF8.GetString(received);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>Seconds; 0 waits as long as it takes.</summary>
        public int timeout { get; set; }
        public bool isDone { get; private set; }
        /// <summary>True when the connection failed or timed out (responseCode is then 0).</summary>
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Put(string uri, byte[] bodyData)
            => new UnityWebRequest(uri, "PUT") { uploadHandler = new UploadHandlerRaw(bodyData), downloadHandler = new DownloadHandlerBuffer() };

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        /// <summary>The request goes out in the background; its result lands on the frame loop, where a
        /// coroutine yielding the returned operation sees it done on a later frame.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Sending the same request a second time starts another send here, whereas Unity
            // throws an InvalidOperationException for a request that has already been sent.
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
            }
            int seconds = timeout;
            Task.Run(async () =>
            {
                long code = 0;
                byte[] body = null;
                string err = null;
                bool networkError = false;
                using (var cts = seconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(seconds)) : new CancellationTokenSource())
                    try
                    {
                        using (var response = await client.SendAsync(message, cts.Token))
                        {
                            code = (long)response.StatusCode;
                            body = await response.Content.ReadAsByteArrayAsync(cts.Token);
                            if (code >= 400) err = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                        }
                    }
                    catch (OperationCanceledException) { networkError = true; err = "Request timeout"; code = 0; }
                    catch (Exception) { networkError = true; err = "Cannot connect to destination host"; code = 0; }
                Engine.Post(() =>
                {
                    responseCode = code;
                    error = err;
                    isNetworkError = networkError;
                    if (downloadHandler != null) downloadHandler.received = body;
                    isDone = op.isDone = true;
                });
            });
            return op;
        }
    }
}
