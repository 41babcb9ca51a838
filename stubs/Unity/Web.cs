// Stand-in for Unity's web requests (not Unity itself): WWW makes a real HTTP POST, and an audio
// clip request reads the clip's file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    /// <summary>A POST of the form's fields; a coroutine that yields it waits for the answer.</summary>
    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task<HttpResponseMessage> request;
        string body;

        public WWW(string url, WWWForm form)
        {
            try { request = client.PostAsync(url, new FormUrlEncodedContent(form.fields)); }
            catch (Exception e) { request = Task.FromException<HttpResponseMessage>(e); }
        }

        public bool isDone => request.IsCompleted;
        public override bool keepWaiting => !isDone;

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (request.IsFaulted) return request.Exception.GetBaseException().Message;
                return request.Result.IsSuccessStatusCode ? null : ((int)request.Result.StatusCode) + " " + request.Result.ReasonPhrase;
            }
        }

        public string text => body ??= isDone && error == null ? request.Result.Content.ReadAsStringAsync().Result : "";

        public void Dispose() { if (request.IsCompletedSuccessfully) request.Result.Dispose(); }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly string path;
        Task<byte[]> reading;

        internal UnityWebRequest(string path) => this.path = path;

        public UnityWebRequest SendWebRequest()
        {
            reading = File.ReadAllBytesAsync(path);
            return this;
        }

        public bool isDone => reading != null && reading.IsCompleted;
        public bool isNetworkError => isDone && reading.IsFaulted;
        public bool isHttpError => false;
        public string error => isNetworkError ? reading.Exception.GetBaseException().Message : null;
        internal AudioClip Clip() => new AudioClip { name = Path.GetFileNameWithoutExtension(path), data = reading.Result };
        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// The uri is read as a file path and audioType is ignored; Unity fetches the URI and
        /// decodes the clip by that type.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.Clip();
    }
}
