// Stand-in for UnityEngine.WWW and WWWForm: real HTTP (and file:// reads) on a background task,
// yielded from coroutines until done. When the environment variable STANDIN_SERVER_URL is set
// (for example http://127.0.0.1:5123), every http(s) host the scripts name is sent there instead,
// with the original host in the X-Original-Host header; without it the scripts' own hosts are used.
// Dispose cancels a request still running.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private volatile bool _done;
        private string _error;
        private byte[] _bytes = new byte[0];
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            StandIn.Host.BeginIO();
            Task.Run(() => Fetch(url, postData, headers));
        }

        public bool isDone { get { return _done; } }

        public override bool keepWaiting { get { return !_done; } }

        public string error { get { return _done ? _error : null; } }

        public string text { get { return _done ? Encoding.UTF8.GetString(_bytes) : ""; } }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (_done) t.LoadImage(_bytes);
                return t;
            }
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }

        private async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    _bytes = File.ReadAllBytes(uri.LocalPath);
                    return;
                }
                using var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Redirect(uri));
                request.Headers.TryAddWithoutValidation("X-Original-Host", uri.Host);
                string contentType = null;
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                }
                using var response = await Client.SendAsync(request, _cancel.Token);
                _bytes = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                _error = e is TaskCanceledException ? "The request timed out" : e.InnerException?.Message ?? e.Message;
            }
            finally
            {
                _done = true;
                StandIn.Host.EndIO();
            }
        }

        public void Dispose() { _cancel.Cancel(); }

        /// <summary>The scripts' hosts, pointed at the server stand-in when the setting names one.</summary>
        private static Uri Redirect(Uri uri)
        {
            var server = StandIn.Host.ServerUrl;
            if (string.IsNullOrEmpty(server)) return uri;
            return new Uri(new Uri(server), uri.PathAndQuery);
        }
    }

    /// <summary>The scripts send their own bodies; they take only the form's headers.</summary>
    public class WWWForm
    {
        public void AddField(string fieldName, string value) { }

        /// <summary>A new dictionary each time, holding the form's content type.</summary>
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }
}
