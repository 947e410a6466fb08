// Replacement collaboration server: relays ARCCCollaboration's line protocol (handshake, users, rooms, shares, casts,
// subscriber counts, remote scripts) over TCP on 127.0.0.1, and, when --discovery is given, answers the UDP discovery
// request of both clients ("SiteSight" and "ARDI") from loopback senders.
// Run: mono Collab.exe --port PORT [--discovery PORT] [--web PORT] [--data PORT]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Collab
{
    class User
    {
        public int ID;
        public TcpClient Conn;
        public string Name = "";
        public string Room = "";
        public StreamWriter Out;
        public List<User> Watchers = new List<User>();

        public void Send(string Line)
        {
            lock (Out)
            {
                try { Out.Write(Line + "\n"); Out.Flush(); }
                catch (Exception) { }
            }
        }
    }

    public static class Program
    {
        static readonly object Lock = new object();
        static List<User> Users = new List<User>();
        static List<string> Rooms = new List<string>();
        static int NextID = 1, Port = 5225, Discovery = 0, Web = 80, Data = 8079;
        static TcpListener Listener;
        static UdpClient Udp;

        static int Main(string[] args)
        {
            if (Start(args) < 0) return 1;
            Console.WriteLine("Collab ready: tcp 127.0.0.1:" + Port + (Discovery > 0 ? ", discovery udp " + Discovery : ""));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Starts listening (in-process for tests); returns the TCP port, or -1 on bad arguments.</summary>
        public static int Start(string[] args)
        {
            Stop();
            Port = 5225; Discovery = 0; Web = 80; Data = 8079;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                int V = int.Parse(args[i + 1]);
                switch (args[i])
                {
                    case "--port": Port = V; break;
                    case "--discovery": Discovery = V; break;
                    case "--web": Web = V; break;
                    case "--data": Data = V; break;
                    default: Console.Error.WriteLine("Usage: Collab.exe --port PORT [--discovery PORT] [--web PORT] [--data PORT]"); return -1;
                }
            }
            TcpListener Li = Listener = new TcpListener(IPAddress.Loopback, Port);
            Li.Start();
            Port = ((IPEndPoint)Li.LocalEndpoint).Port;
            if (Discovery > 0)
            {
                UdpClient Ud = Udp = new UdpClient(new IPEndPoint(IPAddress.Any, Discovery));
                new Thread(() => Discover(Ud)) { IsBackground = true }.Start();
            }
            new Thread(() =>
            {
                try { while (true) { TcpClient C = Li.AcceptTcpClient(); new Thread(() => Serve(C)) { IsBackground = true }.Start(); } }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return Port;
        }

        /// <summary>Stops listening and drops every user and room.</summary>
        public static void Stop()
        {
            lock (Lock)
            {
                if (Listener != null) Listener.Stop();
                if (Udp != null) Udp.Close();
                Listener = null; Udp = null;
                foreach (User X in Users) X.Conn.Close();
                Users.Clear(); Rooms.Clear();
                NextID = 1;
            }
        }

        static void Discover(UdpClient S)
        {
            while (true)
            {
                IPEndPoint From = new IPEndPoint(IPAddress.Any, 0);
                byte[] B;
                try { B = S.Receive(ref From); } catch (Exception) { return; }
                // Header 05 C8 64, the name's length, then the name.
                if (B.Length < 4 || B[0] != 5 || B[1] != 200 || B[2] != 100 || !Local(From.Address)) continue;
                string Name = Encoding.ASCII.GetString(B, 4, Math.Min(B[3], B.Length - 4));
                string Reply = Name == "SiteSight" ? "ACK|" + Port + "|" + Web : Name == "ARDI" ? "ACK|" + Data + "|" + Web : null;
                Console.WriteLine("Discovery request for " + Name + (Reply == null ? ": ignored" : ": " + Reply));
                if (Reply == null) continue;
                byte[] R = Encoding.ASCII.GetBytes(Reply);
                S.Send(R, R.Length, From);
            }
        }

        // Only this machine is answered (a sender without an address of its own shows as 0.0.0.0).
        static bool Local(IPAddress A)
        {
            return IPAddress.IsLoopback(A) || A.Equals(IPAddress.Any);
        }

        static void Serve(TcpClient C)
        {
            Stream S = C.GetStream();
            User U = new User { Conn = C, Out = new StreamWriter(S, new UTF8Encoding(false)) };
            lock (Lock)
            {
                U.ID = NextID++;
                Users.Add(U);
            }
            U.Send("HDSK|Collab|1.0");
            try
            {
                StreamReader R = new StreamReader(S, new UTF8Encoding(false));
                string Line;
                while ((Line = R.ReadLine()) != null)
                    lock (Lock) Handle(U, Line);
            }
            catch (Exception) { }
            lock (Lock)
            {
                // A user dropped by Stop is gone already.
                if (!Users.Remove(U)) return;
                Join(U, "");
                foreach (User W in Users)
                    if (W.Watchers.Remove(U)) W.Send("SUBC|" + W.Watchers.Count);
                SendUsers();
            }
            C.Close();
        }

        static void Handle(User U, string Line)
        {
            Console.WriteLine(U.ID + "> " + Line);
            string[] P = Line.Split('|');
            string Arg = P.Length > 1 ? P[1] : "";
            switch (P[0])
            {
                case "LGIN":
                    U.Name = Arg;
                    U.Send("UID|" + U.ID);
                    SendUsers();
                    U.Send("ROOM|" + Rooms.Count + Tail(Rooms));
                    break;
                case "RMCT":
                case "RMJO":
                    if (Arg != "") Join(U, Arg);
                    break;
                case "SHARE":
                    // To the named user, or with "*" to the sender's room (everyone when in none); a room
                    // invitation with "*" goes to those outside the room.
                    if (P.Length < 3) break;
                    string Msg = "SHARE|" + U.Name + "|" + string.Join("|", P, 2, P.Length - 2);
                    List<User> To = Targets(U, Arg);
                    if (Arg == "*" && P[2] == "JOINROOM") To = Users.FindAll(X => X != U && X.Name != "" && X.Room != U.Room);
                    foreach (User T in To) T.Send(Msg);
                    break;
                case "SCRP":
                    foreach (User T in Targets(U, "*")) T.Send(Line);
                    break;
                case "CAST":
                    foreach (User T in U.Watchers) T.Send(Line);
                    break;
                case "SUB":
                    User B = Users.Find(X => X.Name == Arg && X != U);
                    if (B != null && !B.Watchers.Contains(U))
                    {
                        B.Watchers.Add(U);
                        B.Send("SUBC|" + B.Watchers.Count);
                    }
                    break;
            }
        }

        static string Tail(IEnumerable<string> L)
        {
            StringBuilder B = new StringBuilder();
            foreach (string S in L) B.Append("|" + S);
            return B.ToString();
        }

        static List<User> Targets(User From, string To)
        {
            return Users.FindAll(X => X != From && X.Name != "" &&
                (To != "*" ? X.Name == To : From.Room == "" || X.Room == From.Room));
        }

        // Moves U into Room ("" for none), telling both rooms' members and everyone the room list.
        static void Join(User U, string Room)
        {
            string Old = U.Room;
            U.Room = Room;
            if (Room != "" && !Rooms.Contains(Room)) Rooms.Add(Room);
            if (Room != "") U.Send("RMNM|" + Room);
            foreach (string R in Old == Room ? new[] { Room } : new[] { Old, Room })
            {
                if (R == "") continue;
                List<User> In = Users.FindAll(X => X.Room == R);
                if (In.Count == 0) Rooms.Remove(R);
                string Msg = "RMBR|" + R + Tail(In.ConvertAll(X => X.Name));
                foreach (User M in In) M.Send(Msg);
            }
            if (Old != Room)
                foreach (User M in Users)
                    if (M.Name != "") M.Send("ROOM|" + Rooms.Count + Tail(Rooms));
        }

        static void SendUsers()
        {
            List<User> In = Users.FindAll(X => X.Name != "");
            StringBuilder B = new StringBuilder("USER|" + In.Count);
            foreach (User X in In) B.Append("|" + X.ID + "|" + X.Name);
            foreach (User X in In) X.Send(B.ToString());
        }
    }
}
