// Replacement asset server: the live-data service on the data port (subscribe, update long-poll, unsubscribe).
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Threading;

namespace Server
{
    public class Live
    {
        class Subscription
        {
            public List<string> Codes = new List<string>();
            public Dictionary<string, string> Sent = new Dictionary<string, string>();
        }

        Data Data;
        Dictionary<string, Subscription> Subs = new Dictionary<string, Subscription>();
        int NextID = 1;

        public Live(Data D)
        {
            Data = D;
        }

        public Reply Serve(Request R)
        {
            switch (R.Path)
            {
                case "/subscribe":
                    Subscription S = new Subscription();
                    foreach (string C in R.Get("codes").Split(',')) if (C.Trim() != "") S.Codes.Add(C.Trim());
                    string Id;
                    lock (Subs)
                    {
                        Id = (NextID++).ToString();
                        Subs[Id] = S;
                    }
                    return Reply.Xml(Changes(Id, S));
                case "/update":
                    Subscription U;
                    lock (Subs) Subs.TryGetValue(R.Get("id"), out U);
                    // An unknown id gets a point without a code, which makes the client subscribe again.
                    if (U == null) return Reply.Xml("<r><point/></r>");
                    // Held until a value changes, for at most a second.
                    DateTime Until = DateTime.UtcNow.AddSeconds(1);
                    while (true)
                    {
                        string X = Changes(R.Get("id"), U);
                        if (X.Contains("<point") || DateTime.UtcNow >= Until) return Reply.Xml(X);
                        Thread.Sleep(100);
                    }
                case "/unsubscribe":
                    lock (Subs) Subs.Remove(R.Get("id"));
                    return Reply.Xml("<r/>");
            }
            return Reply.NotFound();
        }

        /// <summary>The points of the subscription whose value differs from the last one sent.</summary>
        string Changes(string Id, Subscription S)
        {
            double T = Api.Now();
            StringBuilder B = new StringBuilder("<r><id>" + Id + "</id>");
            lock (S)
            {
                foreach (string C in S.Codes)
                {
                    Point P;
                    lock (Data) P = Data.FindPoint(C);
                    if (P == null) continue;
                    string V = P.Value(T), Old;
                    if (S.Sent.TryGetValue(C, out Old) && Old == V) continue;
                    S.Sent[C] = V;
                    B.Append("<point code=\"" + SecurityElement.Escape(C) + "\" value=\"" + SecurityElement.Escape(V) + "\"/>");
                }
            }
            return B.Append("</r>").ToString();
        }
    }
}
