// Plain stand-in for the Unity engine (UnityEngine.WWW): reads file:// URLs from disk and
// http(s) URLs with HttpClient; yielding it waits until the request has finished.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<string> request;

        public WWW(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = Uri.UnescapeDataString(url.Substring("file://".Length));
                request = Task.FromResult<string>(null);
                try { fileText = File.ReadAllText(path); }
                catch (Exception ex) { error = ex is FileNotFoundException || ex is DirectoryNotFoundException ? "Couldn't open file " + path : ex.Message; }
            }
            else
            {
                request = GetAsync(url);
            }
        }

        async Task<string> GetAsync(string address)
        {
            try
            {
                using (var response = await client.GetAsync(address).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    return body;
                }
            }
            catch (Exception ex)
            {
                error = ex is TaskCanceledException ? "Request timeout" : ex.Message;
                return null;
            }
        }

        public bool isDone { get { return request.IsCompleted; } }

        public string error { get; private set; }

        string fileText;

        public string text { get { return !isDone ? "" : fileText ?? request.Result ?? ""; } }

        /// <summary>
        /// Empty in this stub; Unity's Dispose releases the request.
        /// </summary>
        public void Dispose()
        {
        }

        public override bool keepWaiting
        {
            get
            {
                // This stub blocks the calling thread until the request ends; Unity's WWW instead
                // keeps waiting frame by frame without blocking.
                if (!request.IsCompleted) request.Wait();
                return false;
            }
        }
    }
}
