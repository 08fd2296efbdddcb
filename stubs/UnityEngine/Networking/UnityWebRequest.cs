// Stand-in for the engine's UnityWebRequest (UnityEngine.Networking): real file and http(s) requests,
// run on a worker thread through HttpClient; isDone turns true there, so a busy-wait or the frame loop sees it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient httpClient = new HttpClient(new HttpClientHandler { UseCookies = false, UseProxy = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation operation;
        private volatile bool done;
        private volatile bool aborted;
        private long received;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public int timeout { get; set; }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public bool isDone => done;

        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);

        public float uploadProgress => done ? 1f : 0f;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, "DELETE");
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            lock (responseHeaders)
            {
                return responseHeaders.TryGetValue(name, out string value) ? value : null;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be reused");
            }
            operation = new UnityWebRequestAsyncOperation();
            Task.Run(Run);
            return operation;
        }

        public void Abort()
        {
            if (!done)
            {
                aborted = true;
                cancellation.Cancel();
            }
        }

        public void Dispose()
        {
            Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        private async Task Run()
        {
            try
            {
                if (timeout > 0)
                {
                    cancellation.CancelAfter(TimeSpan.FromSeconds(timeout));
                }
                if (Uri.TryCreate(Redirected(url), UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    await RunHttp(uri);
                }
                else
                {
                    bool fileScheme = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase);
                    RunFile(fileScheme ? Uri.UnescapeDataString(url.Substring("file://".Length)) : url);
                }
            }
            catch (OperationCanceledException)
            {
                Fail(Result.ConnectionError, aborted ? "Request aborted" : "Request timeout");
            }
            catch (Exception)
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host");
            }
            finally
            {
                done = true;
                operation.Finish();
            }
        }

        private void RunFile(string path)
        {
            switch (method)
            {
                case "PUT":
                case "POST":
                    File.WriteAllBytes(path, uploadHandler?.data ?? Array.Empty<byte>());
                    responseCode = 200;
                    break;
                case "DELETE":
                    responseCode = File.Exists(path) ? 200 : 404;
                    File.Delete(path);
                    break;
                default:
                    if (!File.Exists(path))
                    {
                        responseCode = 404;
                        break;
                    }
                    byte[] bytes = File.ReadAllBytes(path);
                    Interlocked.Exchange(ref received, bytes.Length);
                    downloadHandler?.Receive(bytes);
                    responseCode = 200;
                    break;
            }
            SetResultFromCode("Not Found");
        }

        private async Task RunHttp(Uri uri)
        {
            using var request = new HttpRequestMessage(new HttpMethod(method), uri);
            if (uploadHandler != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                if (uploadHandler.contentType != null)
                {
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
            }
            foreach (KeyValuePair<string, string> header in requestHeaders)
            {
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                {
                    request.Content.Headers.Remove(header.Key);
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            using HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellation.Token);
            responseCode = (long)response.StatusCode;
            lock (responseHeaders)
            {
                foreach (var header in response.Headers)
                {
                    responseHeaders[header.Key] = string.Join(", ", header.Value);
                }
                foreach (var header in response.Content.Headers)
                {
                    responseHeaders[header.Key] = string.Join(", ", header.Value);
                }
            }
            using var body = new MemoryStream();
            using (Stream stream = await response.Content.ReadAsStreamAsync(cancellation.Token))
            {
                var buffer = new byte[81920];
                int read;
                while ((read = await stream.ReadAsync(buffer, cancellation.Token)) > 0)
                {
                    body.Write(buffer, 0, read);
                    Interlocked.Add(ref received, read);
                }
            }
            downloadHandler?.Receive(body.ToArray());
            SetResultFromCode(response.ReasonPhrase);
        }

        private void SetResultFromCode(string reason)
        {
            if (responseCode >= 400)
            {
                Fail(Result.ProtocolError, $"HTTP/1.1 {responseCode} {reason}");
            }
            else
            {
                result = Result.Success;
            }
        }

        private void Fail(Result failure, string message)
        {
            result = failure;
            error = message;
        }
    }
}
