// Replacement asset server: web API, media, history (web port) and live data (data port) for the sample site in
// site.xml, listening on 127.0.0.1 only. Run: mono Server.exe [--web 8080] [--data 8079] [--collab 5225] [--site FILE]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Server
{
    public class Request
    {
        public HttpListenerRequest Raw;
        public string Path;               // below /s/SITE when the request names a site
        public Site Site;                 // that site, else the first one
        public bool SubSite;
        public Dictionary<string, string> Args = new Dictionary<string, string>();

        public string Get(string K, string D = "")
        {
            string V;
            return Args.TryGetValue(K, out V) ? V : D;
        }

        public int Int(string K, int D = 0)
        {
            int V;
            return int.TryParse(Get(K), out V) ? V : D;
        }

        static string Unescape(string S) { return Uri.UnescapeDataString(S.Replace('+', ' ')); }

        public void AddPairs(string S)
        {
            foreach (string P in S.TrimStart('?').Split('&'))
            {
                if (P == string.Empty) continue;
                int I = P.IndexOf('=');
                Args[Unescape(I < 0 ? P : P.Substring(0, I))] = I < 0 ? "" : Unescape(P.Substring(I + 1));
            }
        }

        /// <summary>Form fields, url-encoded or multipart, as WWWForm sends them.</summary>
        public void AddForm(string Type, string Body)
        {
            int B = Type.IndexOf("boundary=");
            if (B < 0) { AddPairs(Body); return; }
            string Mark = "--" + Type.Substring(B + 9).Trim('"');
            foreach (string Part in Body.Split(new[] { Mark }, StringSplitOptions.None))
            {
                int H = Part.IndexOf("\r\n\r\n"), N = Part.IndexOf("name=\"");
                if (H < 0 || N < 0 || N > H) continue;
                string Name = Part.Substring(N + 6, Part.IndexOf('"', N + 6) - N - 6);
                string Val = Part.Substring(H + 4);
                Args[Name] = Val.EndsWith("\r\n") ? Val.Substring(0, Val.Length - 2) : Val;
            }
        }
    }

    public class Reply
    {
        public int Status = 200;
        public string Type = "text/xml";
        public byte[] Body;

        static readonly Encoding Utf8 = new UTF8Encoding(false);

        public static Reply Xml(string S) { return new Reply { Body = Utf8.GetBytes(S) }; }
        public static Reply Text(string S) { return new Reply { Type = "text/plain", Body = Utf8.GetBytes(S) }; }
        public static Reply Html(string S) { return new Reply { Type = "text/html; charset=utf-8", Body = Utf8.GetBytes(S) }; }
        public static Reply Png(byte[] B) { return B == null ? NotFound() : new Reply { Type = "image/png", Body = B }; }
        public static Reply NotFound() { return new Reply { Status = 404, Type = "text/plain", Body = Utf8.GetBytes("Not Found") }; }
    }

    public class Program
    {
        public Data Data;
        public int WebPort = 8080, DataPort = 8079, CollabPort = 5225, MumblePort = 64738;
        public Api Api;
        public Live Live;
        List<HttpListener> Listeners = new List<HttpListener>();

        public static void Main(string[] args)
        {
            Program P = Start(args);
            Console.WriteLine("Server ready: web http://127.0.0.1:" + P.WebPort + "/ data http://127.0.0.1:" + P.DataPort + "/ sites " + string.Join(",", P.Data.Sites.ConvertAll(S => S.Url)));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Loads the site file and starts both listeners; tests may call this in-process and Stop afterwards.</summary>
        public static Program Start(string[] args)
        {
            Program P = new Program();
            string File = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.xml");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--web": P.WebPort = int.Parse(args[++i]); break;
                    case "--data": P.DataPort = int.Parse(args[++i]); break;
                    case "--collab": P.CollabPort = int.Parse(args[++i]); break;
                    case "--mumble": P.MumblePort = int.Parse(args[++i]); break;
                    case "--site": File = args[++i]; break;
                }
            }
            P.Data = Data.Load(File);
            P.Api = new Api(P);
            P.Live = new Live(P.Data);
            P.Listen(P.WebPort, P.Api.Web);
            P.Listen(P.DataPort, P.Live.Serve);
            return P;
        }

        public void Stop()
        {
            foreach (HttpListener L in Listeners) L.Close();
        }

        void Listen(int Port, Func<Request, Reply> Handler)
        {
            HttpListener L = new HttpListener();
            L.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            L.Prefixes.Add("http://localhost:" + Port + "/"); // clients that name this machine (WebPollUpdate)
            L.Start();
            Listeners.Add(L);
            Thread T = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext C;
                    try { C = L.GetContext(); }
                    catch { return; }
                    Thread W = new Thread(() => Serve(C, Handler));
                    W.IsBackground = true;
                    W.Start();
                }
            });
            T.IsBackground = true;
            T.Start();
        }

        void Serve(HttpListenerContext C, Func<Request, Reply> Handler)
        {
            Reply R;
            try
            {
                Request Q = new Request { Raw = C.Request, Path = C.Request.Url.AbsolutePath, Site = Data.Sites[0] };
                if (Q.Path.StartsWith("/s/"))
                {
                    int I = Q.Path.IndexOf('/', 3);
                    Q.Site = Data.FindSite(I < 0 ? Q.Path.Substring(3) : Q.Path.Substring(3, I - 3));
                    Q.Path = I < 0 ? "/" : Q.Path.Substring(I);
                    Q.SubSite = true;
                }
                Q.AddPairs(C.Request.Url.Query);
                if (C.Request.HasEntityBody)
                {
                    using (StreamReader SR = new StreamReader(C.Request.InputStream, Encoding.UTF8))
                    {
                        Q.AddForm(C.Request.ContentType ?? "", SR.ReadToEnd());
                    }
                }
                R = Q.Site == null ? Reply.NotFound() : Handler(Q);
            }
            catch (Exception E)
            {
                Console.WriteLine("Request " + C.Request.Url + " failed: " + E.Message);
                R = new Reply { Status = 500, Type = "text/plain", Body = Encoding.UTF8.GetBytes(E.Message) };
            }
            try
            {
                C.Response.StatusCode = R.Status;
                C.Response.ContentType = R.Type;
                C.Response.ContentLength64 = R.Body.Length;
                C.Response.OutputStream.Write(R.Body, 0, R.Body.Length);
                C.Response.Close();
            }
            catch
            {
            }
        }
    }
}
