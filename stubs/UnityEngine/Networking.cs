// Stand-in for UnityEngine.Networking's UnityWebRequest (over System.Net.Http.HttpClient), WWWForm
// and JsonUtility. A sent request completes in the background; a coroutine that yields its
// operation resumes on the first frame after it is done. While it waits, each frame lasts up to
// its real 1/60 s, so a request to this machine ends within the frames a run gives it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Form fields sent url-encoded, as a POST body; a null value throws, as in Unity.</summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? throw new ArgumentNullException(nameof(value))));
    }

    /// <summary>Public fields filled from JSON by name (System.Text.Json with fields included).</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, _options);
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public bool isDone { get; internal set; }
        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        private readonly ManualResetEventSlim _finished = new ManualResetEventSlim();
        internal void Finish() { Complete(); _finished.Set(); }
        internal override void WaitFrame() => _finished.Wait(TimeSpan.FromSeconds(Internal.Engine.FrameTime));
    }

    /// <summary>
    /// One HTTP request. SendWebRequest starts it on a background task; when it ends, result,
    /// responseCode, error and downloadHandler are set and then the operation is marked done.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        private WWWForm _form;
        private UnityWebRequestAsyncOperation _operation;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds before the request is given up (0: no limit).</summary>
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET);
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, kHttpVerbPOST) { _form = formData };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null) return _operation;
            _operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(Run);
            return _operation;
        }

        private async Task Run()
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (_form != null) message.Content = new FormUrlEncodedContent(_form.fields);
                using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
                using var response = await _client.SendAsync(message, cts.Token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                downloadHandler.bytes = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                if (response.IsSuccessStatusCode) result = Result.Success;
                else { result = Result.ProtocolError; error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}"; }
            }
            catch (OperationCanceledException)
            {
                result = Result.ConnectionError;
                error = "Request timeout";
            }
            catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is UriFormatException)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            downloadHandler.isDone = true;
            _operation.Finish();
        }

        public void Dispose() => downloadHandler?.Dispose();
    }
}
