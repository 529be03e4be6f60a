// Stand-in for Unity's engine: WWW and WWWForm over HTTP (and file:// addresses). A request starts at once and runs in the background;
// a coroutine that yields it resumes when it is done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public byte[] data
        {
            get
            {
                StringBuilder b = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                    b.Append(b.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value ?? ""));
                return Encoding.UTF8.GetBytes(b.ToString());
            }
        }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task task;
        byte[] body;
        string failure;

        public WWW(string url) : this(url, (byte[])null) { }
        public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data) { }
        public WWW(string url, byte[] postData)
        {
            this.url = url;
            task = Task.Run(async () =>
            {
                try
                {
                    if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                    {
                        // A local file, as Unity's WWW reads file:// addresses.
                        string path = new Uri(url).LocalPath;
                        body = System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : new byte[0];
                        if (!System.IO.File.Exists(path)) failure = "Couldn't open file " + path;
                        return;
                    }
                    HttpResponseMessage r;
                    if (postData == null) r = await client.GetAsync(url);
                    else
                    {
                        ByteArrayContent content = new ByteArrayContent(postData);
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                        r = await client.PostAsync(url, content);
                    }
                    body = await r.Content.ReadAsByteArrayAsync();
                    if (!r.IsSuccessStatusCode) failure = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
                catch (Exception e)
                {
                    body = new byte[0];
                    failure = e.InnerException != null ? e.InnerException.Message : e.Message;
                }
            });
        }

        public string url { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }
        /// <summary>
        /// Progress here is only 0 until the request finishes and 1 after, unlike Unity, whose WWW
        /// reports fractional download progress in between.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? failure : null; } }
        public byte[] bytes { get { return isDone ? body : new byte[0]; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(body) : ""; } }
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                if (isDone) t.LoadImage(body);
                return t;
            }
        }
        public AudioClip GetAudioClip() { return AudioClip.Decode(isDone ? body : new byte[0], url); }
        /// <summary>
        /// Dispose does nothing in this stub, so the background request keeps running, unlike
        /// Unity, where disposing a WWW aborts a request still in progress and frees its resources.
        /// </summary>
        public void Dispose() { }
    }
}
