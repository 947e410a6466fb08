// Engine stand-in (CORE): WWW and WWWForm over real HTTP (System.Net) on a background thread; AssetBundle through a hook.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool done;
        byte[] data = new byte[0];
        string err;
        Dictionary<string, string> headers = new Dictionary<string, string>();
        public string url { get; private set; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form?.data, form?.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var t = new Thread(() => Fetch(postData, headers)) { IsBackground = true };
            t.Start();
        }
        /// <summary>
        /// The version is ignored and nothing is cached, so each call starts a fresh request; Unity
        /// keeps downloaded bundles in its cache per version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        void Fetch(byte[] post, Dictionary<string, string> sendHeaders)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile) { data = File.ReadAllBytes(uri.LocalPath); return; }
                // Runs and tests reach no address but this machine's.
                if (!uri.IsLoopback) { err = "Cannot resolve destination host"; return; }
                var req = (HttpWebRequest)WebRequest.Create(uri);
                req.Proxy = null;
                if (sendHeaders != null)
                    foreach (var h in sendHeaders) { if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = h.Value; else req.Headers[h.Key] = h.Value; }
                if (post != null)
                {
                    req.Method = "POST";
                    if (req.ContentType == null) req.ContentType = "application/x-www-form-urlencoded";
                    using (var s = req.GetRequestStream()) s.Write(post, 0, post.Length);
                }
                HttpWebResponse resp;
                try { resp = (HttpWebResponse)req.GetResponse(); }
                catch (WebException we) when (we.Response is HttpWebResponse r) { resp = r; err = (int)r.StatusCode + " " + r.StatusDescription; }
                using (resp)
                {
                    headers["STATUS"] = "HTTP/" + resp.ProtocolVersion + " " + (int)resp.StatusCode + " " + resp.StatusDescription;
                    foreach (string k in resp.Headers.AllKeys) headers[k.ToUpperInvariant()] = resp.Headers[k];
                    var ms = new MemoryStream();
                    using (var s = resp.GetResponseStream()) s.CopyTo(ms);
                    data = ms.ToArray();
                }
            }
            catch (WebException e) { err = e.Status == WebExceptionStatus.ConnectFailure ? "Cannot connect to destination host" : e.Message; }
            catch (Exception e) { err = e.Message; }
            finally { done = true; }
        }

        internal static string Decode(byte[] b)
        {
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
        public override bool keepWaiting { get { return !done; } }
        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress jumps from 0 to 1 on completion, with none of the values in between that Unity
        /// reports while data arrives.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public float uploadProgress { get { return done ? 1f : 0f; } }
        public int bytesDownloaded { get { return done ? data.Length : 0; } }
        public string error { get { return done ? err : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        public string text { get { return done ? Decode(data) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }
        public Texture2D texture { get { var t = new Texture2D(2, 2); LoadImageIntoTexture(t); return t; } }
        public Texture2D textureNonReadable { get { return texture; } }
        public void LoadImageIntoTexture(Texture2D tex) { if (done) tex.LoadImage(data); }
        public MovieTexture movie { get { return new MovieTexture(); } }
        public AssetBundle assetBundle { get { return done && err == null && AssetBundle.Loader != null ? AssetBundle.FromBytes(data) : null; } }
        /// <summary>
        /// Does nothing, so a request in flight keeps running on its thread; Unity's Dispose aborts
        /// it.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e) { return s == null ? null : HttpEscape(s, e); }
        public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' ')); }
        /// <summary>
        /// The encoding is ignored, and the text is always decoded as UTF-8.
        /// </summary>
        public static string UnEscapeURL(string s, Encoding e) { return UnEscapeURL(s); }
        // Form encoding as Unity does it: spaces as '+', unreserved characters kept, the rest as lower-case %xx of the bytes.
        internal static string HttpEscape(string s, Encoding e)
        {
            var b = new StringBuilder();
            foreach (var c in e.GetBytes(s))
            {
                if (c == ' ') b.Append('+');
                else if (c < 128 && (char.IsLetterOrDigit((char)c) || "-_.!*'()".IndexOf((char)c) >= 0)) b.Append((char)c);
                else b.Append('%').Append(c.ToString("x2"));
            }
            return b.ToString();
        }
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();
        readonly string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        /// <summary>
        /// The encoding is ignored, and the field is always written as UTF-8.
        /// </summary>
        public void AddField(string fieldName, string value, Encoding e) { AddField(fieldName, value); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { files.Add(Tuple.Create(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream")); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + boundary + "\"" } }; }
        }
        public byte[] data
        {
            get
            {
                if (files.Count == 0) return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.HttpEscape(f.Key, Encoding.UTF8) + "=" + WWW.HttpEscape(f.Value, Encoding.UTF8))));
                var ms = new MemoryStream();
                Action<string> put = s => { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                foreach (var f in fields) put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n" + f.Value + "\r\n");
                foreach (var f in files)
                {
                    put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: " + f.Item4 + "\r\n\r\n");
                    ms.Write(f.Item2, 0, f.Item2.Length); put("\r\n");
                }
                put("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    // No Unity bundle format here: the player may set Loader to turn downloaded bytes into the bundle's main asset.
    public sealed class AssetBundle : Object
    {
        public static Func<byte[], Object> Loader;
        public Object mainAsset { get; private set; }
        internal static AssetBundle FromBytes(byte[] b) { var a = Loader(b); return a == null ? null : new AssetBundle { mainAsset = a }; }
        public Object[] LoadAllAssets() { return mainAsset == null ? new Object[0] : new[] { mainAsset }; }
        public Object LoadAsset(string name) { return mainAsset != null && mainAsset.name == name ? mainAsset : null; }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name) as T; }
        public bool Contains(string name) { return LoadAsset(name) != null; }
        public void Unload(bool unloadAllLoadedObjects) { if (unloadAllLoadedObjects && mainAsset != null) Object.DestroyImmediate(mainAsset); }
    }
    public static class Caching
    {
        /// <summary>
        /// Nothing is cleared, since this stub keeps no cache; for the same reason IsVersionCached
        /// always answers false.
        /// </summary>
        public static bool CleanCache() { return true; }
        public static bool IsVersionCached(string url, int version) { return false; }
    }
}
