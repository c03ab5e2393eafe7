// Part of the plain Unity engine stand-in for this project's host: WWW over real HTTP,
// finished within its constructor, so it is done before the coroutine that yields it resumes.
// Only this machine (loopback) is reached; any other host fails as unreachable.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>
        /// A request that runs past ten seconds ends with the error "Request timeout"; this limit
        /// is set here on the shared client.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            responseHeaders = new Dictionary<string, string>();
            try { Send(postData, headers); }
            catch (HttpRequestException e) { error = e.Message; }
            catch (UriFormatException e) { error = e.Message; }
            catch (System.Threading.Tasks.TaskCanceledException) { error = "Request timeout"; }
            isDone = true;
        }

        void Send(byte[] postData, Dictionary<string, string> headers)
        {
            var uri = new Uri(url);
            // The request is never sent, so bytes stays empty and responseHeaders holds nothing.
            if (!uri.IsLoopback) { error = "Cannot resolve destination host"; return; }
            var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
                foreach (var h in headers)
                {
                    if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            using (HttpResponseMessage response = client.Send(request))
            {
                bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                responseHeaders["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                foreach (var h in response.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                foreach (var h in response.Content.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                if ((int)response.StatusCode >= 400) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
        }

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public Dictionary<string, string> responseHeaders { get; private set; }
        public override bool keepWaiting { get { return !isDone; } }
        // Lets go of the response, as Unity frees the request's native buffers.
        public void Dispose() { bytes = new byte[0]; responseHeaders.Clear(); }
    }
}
