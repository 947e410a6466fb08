// Replacement asset server: the sample-site model, loaded from the data file, plus what clients post later.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Server
{
    /// <summary>
    /// A live rule, evaluated at a time in Unix seconds: const, sine (mid, amp), ramp (from, to)
    /// or step (values, each held for "every" seconds). History and live values both use it.
    /// </summary>
    public class Rule
    {
        public string Kind = "const";
        public double A, B, Period = 60, Phase;
        public string[] Values = { "0" };
        public int Places = 2;

        public static Rule Read(XmlElement E)
        {
            Rule R = new Rule();
            R.Kind = Data.Attr(E, "rule", "const");
            R.Places = (int)Data.Num(E, "places", 2);
            R.Phase = Data.Num(E, "phase", 0);
            R.Period = Data.Num(E, R.Kind == "step" ? "every" : "period", 60);
            R.A = Data.Num(E, R.Kind == "ramp" ? "from" : "mid", 0);
            R.B = Data.Num(E, R.Kind == "ramp" ? "to" : "amp", 0);
            R.Values = Data.Attr(E, R.Kind == "step" ? "values" : "value", "0").Split(',');
            return R;
        }

        public string At(double T)
        {
            double X = (T + Phase) / Period;
            switch (Kind)
            {
                case "sine": return Data.F(Math.Round(A + B * Math.Sin(2 * Math.PI * X), Places));
                case "ramp": return Data.F(Math.Round(A + (B - A) * (X - Math.Floor(X)), Places));
                case "step": return Values[(int)(Math.Floor(X) % Values.Length + Values.Length) % Values.Length];
                default: return Values[0];
            }
        }
    }

    public class Prop
    {
        public int ID;
        public string Name, Type, On = "On", Off = "Off", OnColour = "30C030", OffColour = "707070";
        public XmlElement Xml;
    }

    /// <summary>One property of one asset, with its live rule.</summary>
    public class Point
    {
        public Asset Asset;
        public Prop Prop;
        public Rule Rule;
        public string Min = "0", Max = "100", Units = "";

        public string Code { get { return Asset.ID + ":" + Prop.ID + ":" + (Prop.Type == "MEASUREMENT" ? "measurement" : "status"); } }
        public string Value(double T) { return Rule.At(T); }
        public double Number(double T)
        {
            double V;
            return double.TryParse(Value(T), NumberStyles.Float, CultureInfo.InvariantCulture, out V) ? V : double.NaN;
        }
    }

    public class Link
    {
        public int ID, Anchor;      // Anchor 0: pos is a world point; otherwise pos is local to that asset
        public string Pos;
    }

    public class Relation
    {
        public int From, To, Type;
        public List<Link> Chain = new List<Link>();
    }

    public class Alert
    {
        public string Name, State = "0";
        public int Prop;
        public double Above = double.NaN, Below = double.NaN;
    }

    public class Model
    {
        public int ID;
        public string Name, Category, Type, Style, Text;
        public List<int> Skins = new List<int>();
    }

    public class Skin
    {
        public int ID;
        public string Name, Diffuse, Surface;
    }

    public class User
    {
        public string Name, Password, Level;
    }

    public class Event
    {
        public string Name;
        public DateTime Start, End;
    }

    /// <summary>A saved viewpoint as PerspectiveUI reads it.</summary>
    public class SavedCamera
    {
        public string Name, Parent = "0", Distance = "0", Position = "0,0,0", Rotation = "0,0,0";
    }

    public class Asset
    {
        public int ID, Parent, Model, Skin, ArTag = -1, IsoRel = -1;
        public string Name, Description = "", Tag = "", Colour = "FFFFFF", Floor, IsoStatus = "Live", Area = "", Offsets;
        public double[] Pos;                                  // server frame: x, y on plan, z up; null when not placed
        public double[] Rot = { 0, 0, 0, 1 };                 // quaternion in the client's frame
        public double[] Scale = { 1, 1, 1 };
        public string ArPosition = "0,0,0", ArScale = "0.2,0.2,0.2", ArRotation = "0,0,0,1";
        public List<Point> Points = new List<Point>();
        public List<string> Tags = new List<string>();
        public List<Alert> Alerts = new List<Alert>();
        public List<XmlElement> Cameras = new List<XmlElement>(), Behaviours = new List<XmlElement>();
        public XmlElement Path, Binding;

        /// <summary>Position in the site frame (x, y on the plan, z up), "x,y,z".</summary>
        public string ServerPos { get { return Pos == null ? "" : Data.F(Pos[0]) + "," + Data.F(Pos[1]) + "," + Data.F(Pos[2]); } }
    }

    public class Site
    {
        public string Url, Name;
        public bool AuthRequired;
        public List<Asset> Assets = new List<Asset>();
        public List<Relation> Relations = new List<Relation>();
        public List<Event> Events = new List<Event>();
        public Dictionary<string, List<SavedCamera>> Cameras = new Dictionary<string, List<SavedCamera>>();
        public Dictionary<string, XmlElement> Scripts = new Dictionary<string, XmlElement>();

        public Asset Find(int ID) { return Assets.Find(A => A.ID == ID); }

        /// <summary>The environment (the first asset with a floor) when ID names none of its own.</summary>
        public Asset Environment(int ID)
        {
            Asset A = Find(ID);
            return A != null && A.Floor != null ? A : Assets.Find(X => X.Floor != null);
        }

        /// <summary>
        /// The asset, everything below it and the assets it is related to, as a build around it shows them; for an
        /// environment, every asset but the environment itself.
        /// </summary>
        public List<Asset> Scope(int ID)
        {
            Asset Root = Find(ID) ?? Environment(ID);
            List<Asset> L = new List<Asset>();
            if (Root == null) return L;
            if (Root.Floor == null) L.Add(Root);
            foreach (Asset A in Assets)
            {
                bool Related = Relations.Exists(R => (R.From == Root.ID && R.To == A.ID) || (R.To == Root.ID && R.From == A.ID));
                if (A != Root && (Under(A, Root) || Related)) L.Add(A);
            }
            return L;
        }

        bool Under(Asset A, Asset Root)
        {
            Asset P = Find(A.Parent);
            for (int i = 0; i < 20 && P != null; i++, P = Find(P.Parent))
            {
                if (P == Root) return true;
            }
            return false;
        }

        /// <summary>Site, area and asset names, ending with the asset's name as the search list needs.</summary>
        public string FullName(Asset A)
        {
            string S = A.Name;
            Asset P = Find(A.Parent);
            for (int i = 0; i < 20 && P != null; i++, P = Find(P.Parent))
            {
                S = P.Name + " " + S;
            }
            return S.StartsWith(Name) ? S : Name + " " + S;
        }
    }

    public class Data
    {
        public string Name;
        public List<KeyValuePair<string, string>> Settings = new List<KeyValuePair<string, string>>();
        public List<User> Users = new List<User>();
        public List<Prop> Props = new List<Prop>();
        public List<XmlElement> Relationships = new List<XmlElement>();
        public List<Model> Models = new List<Model>();
        public List<Skin> Skins = new List<Skin>();
        public List<Site> Sites = new List<Site>();
        public Dictionary<string, Point> Points = new Dictionary<string, Point>();
        public Dictionary<string, User> Sessions = new Dictionary<string, User>();
        public int NextLink = 1000;

        public static string F(double V) { return V.ToString("0.######", CultureInfo.InvariantCulture); }
        public static string Attr(XmlElement E, string N, string D = "") { return E.HasAttribute(N) ? E.GetAttribute(N) : D; }
        public static double Num(XmlElement E, string N, double D)
        {
            double V;
            return double.TryParse(Attr(E, N), NumberStyles.Float, CultureInfo.InvariantCulture, out V) ? V : D;
        }
        public static int Int(XmlElement E, string N, int D = 0) { return (int)Num(E, N, D); }

        /// <summary>Numbers from text such as "1.0, 2.5, 3" or "(1, 2, 3)".</summary>
        public static double[] Vec(string S)
        {
            string[] B = S.Trim('(', ')', ' ').Split(',');
            double[] V = new double[B.Length];
            for (int i = 0; i < B.Length; i++)
            {
                V[i] = double.Parse(B[i].Trim(' ', '(', ')'), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return V;
        }

        public static string Join(double[] V)
        {
            string[] S = Array.ConvertAll(V, F);
            return string.Join(",", S);
        }

        /// <summary>Quaternion of Euler angles in degrees, applied z, then x, then y like the client's engine.</summary>
        public static double[] Euler(double[] E)
        {
            double D = Math.PI / 360;
            double[] Qx = { Math.Sin(E[0] * D), 0, 0, Math.Cos(E[0] * D) };
            double[] Qy = { 0, Math.Sin(E[1] * D), 0, Math.Cos(E[1] * D) };
            double[] Qz = { 0, 0, Math.Sin(E[2] * D), Math.Cos(E[2] * D) };
            return Mul(Mul(Qy, Qx), Qz);
        }

        /// <summary>Euler angles in degrees (z, then x, then y) of a quaternion: the inverse of Euler.</summary>
        public static double[] EulerOf(double[] Q)
        {
            double X = Q[0], Y = Q[1], Z = Q[2], W = Q[3], R = 180 / Math.PI;
            double[] E = { Math.Asin(Math.Max(-1, Math.Min(1, 2 * (W * X - Y * Z)))) * R, Math.Atan2(2 * (W * Y + X * Z), 1 - 2 * (X * X + Y * Y)) * R,
                Math.Atan2(2 * (W * Z + X * Y), 1 - 2 * (X * X + Z * Z)) * R };
            for (int i = 0; i < 3; i++) E[i] = Math.Round((E[i] + 360) % 360, 4);
            return E;
        }

        static double[] Mul(double[] A, double[] B)
        {
            return new double[] {
                A[3] * B[0] + A[0] * B[3] + A[1] * B[2] - A[2] * B[1],
                A[3] * B[1] - A[0] * B[2] + A[1] * B[3] + A[2] * B[0],
                A[3] * B[2] + A[0] * B[1] - A[1] * B[0] + A[2] * B[3],
                A[3] * B[3] - A[0] * B[0] - A[1] * B[1] - A[2] * B[2] };
        }

        /// <summary>A time relative to Now, such as "-2h30m" or "-1d".</summary>
        static DateTime Offset(string S, DateTime Now)
        {
            double Sign = S.StartsWith("-") ? -1 : 1, Secs = 0, N = 0;
            foreach (char C in S.TrimStart('-', '+'))
            {
                if (char.IsDigit(C)) { N = N * 10 + (C - '0'); continue; }
                Secs += N * (C == 'd' ? 86400 : C == 'h' ? 3600 : C == 'm' ? 60 : 1);
                N = 0;
            }
            return Now.AddSeconds(Sign * (Secs + N));
        }

        public Site FindSite(string Url) { return Sites.Find(S => S.Url == Url); }
        public Prop FindProp(int ID) { return Props.Find(P => P.ID == ID); }
        public Model FindModel(int ID) { return Models.Find(M => M.ID == ID); }
        public Skin FindSkin(int ID) { return Skins.Find(S => S.ID == ID); }

        public Point FindPoint(string Code)
        {
            Point P;
            return Points.TryGetValue(Code, out P) ? P : null;
        }

        public static Data Load(string File)
        {
            XmlDocument Doc = new XmlDocument();
            Doc.Load(File);
            XmlElement Root = Doc.DocumentElement;
            Data D = new Data();
            D.Name = Attr(Root, "name");
            DateTime Now = DateTime.Now;
            Now = new DateTime(Now.Year, Now.Month, Now.Day, Now.Hour, Now.Minute, 0);

            foreach (XmlElement E in Root.ChildNodes.OfType())
            {
                switch (E.Name)
                {
                    case "setting": D.Settings.Add(new KeyValuePair<string, string>(Attr(E, "name"), E.InnerText)); break;
                    case "user": D.Users.Add(new User { Name = Attr(E, "name"), Password = Attr(E, "password"), Level = Attr(E, "level", "viewer") }); break;
                    case "relationship": D.Relationships.Add(E); break;
                    case "skin": D.Skins.Add(new Skin { ID = Int(E, "id"), Name = Attr(E, "name"), Diffuse = Attr(E, "diffuse"), Surface = Attr(E, "surface") }); break;
                    case "property":
                        Prop P = new Prop { ID = Int(E, "id"), Name = Attr(E, "name"), Type = Attr(E, "type"), Xml = E };
                        P.On = Attr(E, "on", P.On); P.Off = Attr(E, "off", P.Off);
                        P.OnColour = Attr(E, "oncolour", P.OnColour); P.OffColour = Attr(E, "offcolour", P.OffColour);
                        D.Props.Add(P);
                        break;
                    case "model":
                        Model M = new Model { ID = Int(E, "id"), Name = Attr(E, "name"), Category = Attr(E, "category"), Type = Attr(E, "type"), Style = Attr(E, "style") };
                        M.Text = E.InnerText.TrimStart('\r', '\n');
                        foreach (string S in Attr(E, "skins").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) M.Skins.Add(int.Parse(S));
                        D.Models.Add(M);
                        break;
                    case "site": D.Sites.Add(D.LoadSite(E, Now)); break;
                }
            }
            return D;
        }

        Site LoadSite(XmlElement X, DateTime Now)
        {
            Site S = new Site { Url = Attr(X, "url"), Name = Attr(X, "name"), AuthRequired = Attr(X, "authrequired", "no") != "no" };
            foreach (XmlElement E in X.ChildNodes.OfType())
            {
                switch (E.Name)
                {
                    case "asset": S.Assets.Add(LoadAsset(E)); break;
                    case "rel":
                        Relation R = new Relation { From = Int(E, "from"), To = Int(E, "to"), Type = Int(E, "type") };
                        List<XmlElement> Ls = E.ChildNodes.OfType();
                        for (int i = 0; i < Ls.Count; i++)
                        {
                            R.Chain.Add(new Link { ID = NextLink++, Pos = Attr(Ls[i], "pos"), Anchor = i == 0 ? R.From : i == Ls.Count - 1 ? R.To : 0 });
                        }
                        S.Relations.Add(R);
                        break;
                    case "camera":
                        string U = Attr(E, "user");
                        if (!S.Cameras.ContainsKey(U)) S.Cameras[U] = new List<SavedCamera>();
                        S.Cameras[U].Add(new SavedCamera { Name = Attr(E, "name"), Parent = Attr(E, "parent", "0"), Distance = Attr(E, "distance", "0"), Position = Attr(E, "position"), Rotation = Attr(E, "rotation") });
                        break;
                    case "event": S.Events.Add(new Event { Name = Attr(E, "name"), Start = Offset(Attr(E, "start"), Now), End = Offset(Attr(E, "end"), Now) }); break;
                    case "tour": S.Scripts[Attr(E, "name")] = (XmlElement)E.SelectSingleNode("script"); break;
                }
            }
            return S;
        }

        Asset LoadAsset(XmlElement X)
        {
            Asset A = new Asset { ID = Int(X, "id"), Name = Attr(X, "name"), Description = Attr(X, "description"), Tag = Attr(X, "tag"), Parent = Int(X, "parent") };
            A.Model = Int(X, "model"); A.Skin = Int(X, "skin"); A.Colour = Attr(X, "colour", A.Colour).TrimStart('#').ToUpperInvariant();
            if (X.HasAttribute("pos")) A.Pos = Vec(Attr(X, "pos"));
            if (X.HasAttribute("rot")) A.Rot = Euler(Vec(Attr(X, "rot")));
            foreach (XmlElement E in X.ChildNodes.OfType())
            {
                switch (E.Name)
                {
                    case "v":
                        Point P = new Point { Asset = A, Prop = FindProp(Int(E, "p")), Rule = Rule.Read(E) };
                        P.Min = Attr(E, "min", "0");
                        P.Max = Attr(E, "max", P.Prop.Type == "MEASUREMENT" ? "100" : "1");
                        P.Units = Attr(E, "units");
                        A.Points.Add(P);
                        Points[P.Code] = P;
                        break;
                    case "tag": A.Tags.Add(E.InnerText); break;
                    case "floor": A.Floor = E.InnerText.TrimStart('\r', '\n'); break;
                    case "artag":
                        A.ArTag = Int(E, "id"); A.Area = Attr(E, "area");
                        A.ArPosition = Attr(E, "position", A.ArPosition); A.ArScale = Attr(E, "scale", A.ArScale); A.ArRotation = Attr(E, "rotation", A.ArRotation);
                        break;
                    case "iso": A.IsoRel = Int(E, "rel"); A.IsoStatus = Attr(E, "status", A.IsoStatus); break;
                    case "alert": A.Alerts.Add(new Alert { Name = Attr(E, "name"), State = Attr(E, "state", "0"), Prop = Int(E, "p"), Above = Num(E, "above", double.NaN), Below = Num(E, "below", double.NaN) }); break;
                    case "camera": A.Cameras.Add(E); break;
                    case "path": A.Path = E; break;
                    case "binding": A.Binding = E; break;
                    case "behaviour": A.Behaviours.Add(E); break;
                }
            }
            return A;
        }

        /// <summary>An alert's state now: from its rule's threshold when it has one, else as stored.</summary>
        public string AlertState(Asset A, Alert L, double T)
        {
            Point P = A.Points.Find(X => X.Prop.ID == L.Prop);
            if (P == null) return L.State;
            double V = P.Number(T);
            return (V > L.Above || V < L.Below) ? "1" : "0";
        }
    }

    static class XmlExt
    {
        public static List<XmlElement> OfType(this XmlNodeList L)
        {
            List<XmlElement> R = new List<XmlElement>();
            foreach (XmlNode N in L) if (N is XmlElement) R.Add((XmlElement)N);
            return R;
        }
    }
}
