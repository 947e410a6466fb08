// Replacement asset server: the web API on the web port, every reply computed from the site data and the edits posted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using System.Xml;

namespace Server
{
    public class Api
    {
        Program P;
        Data Data;
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public Api(Program Owner)
        {
            P = Owner;
            Data = Owner.Data;
        }

        public static double Now() { return (DateTime.UtcNow - Epoch).TotalSeconds; }
        static string E(string S) { return SecurityElement.Escape(S ?? ""); }
        static string A(string N, object V) { return " " + N + "=\"" + E(V is double ? Data.F((double)V) : V.ToString()) + "\""; }
        static Reply Ok() { return Reply.Xml("<result>ok</result>"); }

        public Reply Web(Request R)
        {
            string Path = R.Path;
            lock (Data)
            {
                if (Path.StartsWith("/api/getuserpersistent")) return Persistent(R);
                if (Path.StartsWith("/media/")) return Media.Serve(Data, R);
                if (Path.StartsWith("/tools/digitaltexture/gettexture")) return Reply.Png(Media.Digital(Data.FindProp(R.Int("property")), R.Get("value")));
                if (Path.StartsWith("/dashboard/") || Path.StartsWith("/measurement/") || Path.StartsWith("/chart/trend/live/") || Path == "/assets/ddashboard.php") return Page(R);
                switch (Path)
                {
                    case "/api/connect": return Connect(R);
                    case "/api/auth": return Auth(R);
                    case "/api/getconfiguration":
                    case "/api/getconfiguration.php": return Configuration();
                    case "/api/setcameras": return SetCameras(R);
                    case "/api/getdedetail.php": return DeDetail(R);
                    case "/api/getobjmodel":
                    case "/api/getobjmodel.php":
                        Model M = Data.FindModel(R.Int("id"));
                        if (M == null) return Reply.NotFound();
                        // FBX text names its charset for the viewer's builders (their requests carry ts), which read it as
                        // text; the floor-plan builder takes it as a bundle.
                        Reply T = Reply.Text(M.Text);
                        if (M.Text.StartsWith(";")) T.Type = R.Get("ts") != "" ? T.Type + "; charset=utf-8" : "application/octet-stream";
                        return T;
                    case "/api/getenvmodel.php":
                        Asset Env = R.Site.Environment(R.Int("id"));
                        return Env == null ? Reply.NotFound() : Reply.Text(Env.Floor);
                    case "/api/getenvdetail.php": return EnvDetail(R);
                    case "/api/getall.php": return All(R);
                    case "/api/getdetails.php": return Details(R);
                    case "/api/getderelationships.php": return Relationships(R);
                    case "/api/getenvalerts.php": return Alerts(R);
                    case "/api/getenvtags.php": return Tags(R);
                    case "/api/getvedetail": return VeDetail(R);
                    case "/api/search": return Search(R);
                    case "/api/getevents": return Events(R);
                    case "/api/getmodels": return Models(R);
                    case "/api/getvalue": return Value(R);
                    case "/api/asset/copybehaviours": return CopyBehaviours(R);
                    case "/api/setlocation": return SetLocation(R, false);
                    case "/api/setlocation.php": return SetLocation(R, true);
                    case "/api/saveconnection": return SaveConnection(R);
                    case "/api/gethistorybulk": return Reply.Text(History.Bulk(Data, R, true, R.Get("format", "tdle") == "tdle"));
                    case "/api/gethistorybulk.php": return Reply.Text(History.Bulk(Data, R, false, R.Get("format", "tdl") == "tdle"));
                }
            }
            return Reply.NotFound();
        }

        string UserOf(Request R)
        {
            User U;
            return Data.Sessions.TryGetValue(R.Get("apicode"), out U) ? U.Name : "";
        }

        #region Connection

        Reply Connect(Request R)
        {
            string Host = R.Raw.Url.Host;
            StringBuilder B = new StringBuilder("<server>");
            B.Append("<name>" + E(R.SubSite ? R.Site.Name : Data.Name) + "</name>");
            B.Append("<authrequired>" + (R.Site.AuthRequired ? "yes" : "no") + "</authrequired><sites>");
            foreach (Site S in Data.Sites) B.Append("<site" + A("url", S.Url) + ">" + E(S.Name) + "</site>");
            B.Append("</sites>");
            B.Append("<service name=\"web\"" + A("port", R.Raw.Url.Port) + "/>");
            B.Append("<service name=\"data\"" + A("port", P.DataPort) + A("host", Host) + "/>");
            B.Append("<service name=\"collab\"" + A("port", P.CollabPort) + A("host", Host) + "/>");
            B.Append("<service name=\"mumble\"" + A("port", P.MumblePort) + A("host", Host) + "/>");
            foreach (KeyValuePair<string, string> S in Data.Settings) B.Append("<setting" + A("name", S.Key) + ">" + E(S.Value) + "</setting>");
            return Reply.Xml(B.Append("</server>").ToString());
        }

        Reply Auth(Request R)
        {
            User U = Data.Users.Find(X => X.Name == R.Get("username") && X.Password == R.Get("password"));
            if (U == null) return Reply.Xml("<auth><error>Unknown user or wrong password</error></auth>");
            string Code = Guid.NewGuid().ToString("N");
            Data.Sessions[Code] = U;
            return Reply.Xml("<auth><authcode>" + Code + "</authcode><level>" + E(U.Level) + "</level></auth>");
        }

        Reply Configuration()
        {
            StringBuilder B = new StringBuilder("<configuration>");
            foreach (Prop Pr in Data.Props) B.Append(Pr.Xml.OuterXml);
            foreach (XmlElement X in Data.Relationships) B.Append(X.OuterXml);
            return Reply.Xml(B.Append("</configuration>").ToString());
        }

        Reply Persistent(Request R)
        {
            List<SavedCamera> L;
            if (!R.Site.Cameras.TryGetValue(UserOf(R), out L) && !R.Site.Cameras.TryGetValue("", out L)) L = new List<SavedCamera>();
            StringBuilder B = new StringBuilder("<persistent>");
            foreach (SavedCamera C in L)
            {
                B.Append("<camera" + A("name", C.Name) + A("parent", C.Parent) + A("distance", C.Distance) + A("position", C.Position) + A("rotation", C.Rotation) + "/>");
            }
            return Reply.Xml(B.Append("</persistent>").ToString());
        }

        /// <summary>Each field is "name|x,y,z|ex,ey,ez|distance|lockedTo"; the client sends the distance negated.</summary>
        Reply SetCameras(Request R)
        {
            List<SavedCamera> L = new List<SavedCamera>();
            for (int i = 0; i < R.Int("camcount"); i++)
            {
                string[] S = R.Get("camera" + i).Split('|');
                if (S.Length < 5) continue;
                double D;
                string Dist = double.TryParse(S[3], NumberStyles.Float, CultureInfo.InvariantCulture, out D) ? Data.F(-D) : S[3];
                L.Add(new SavedCamera { Name = S[0], Position = S[1], Rotation = S[2], Distance = Dist, Parent = S[4] });
            }
            R.Site.Cameras[UserOf(R)] = L;
            return Ok();
        }

        #endregion

        #region Environment

        /// <summary>
        /// Live points carry "@source:asset:property:current value" as the builders read it. The site's y axis runs
        /// along the viewer's z axis (yup), as positions and the grid are placed.
        /// </summary>
        Reply DeDetail(Request R)
        {
            double T = Now();
            StringBuilder B = new StringBuilder("<environment" + A("id", R.Int("id", 1)) + A("yup", 1) + ">");
            foreach (Asset As in R.Site.Scope(R.Int("id", 1)))
            {
                B.Append("<asset" + A("id", As.ID) + A("name", As.Name) + (As.Model > 0 ? A("model", As.Model) : "") + A("colour", As.Colour) + A("skin", As.Skin));
                if (As.Parent > 0) B.Append(A("relativeto", As.Parent));
                if (As.Pos != null) B.Append(A("position", As.ServerPos) + A("rotation", Data.Join(Data.EulerOf(As.Rot))) + A("scale", Data.Join(As.Scale)));
                if (As.Offsets != null) B.Append(A("offsets", As.Offsets));
                B.Append(">");
                foreach (Point Pt in As.Points)
                {
                    bool M = Pt.Prop.Type == "MEASUREMENT";
                    B.Append("<value" + A("id", Pt.Prop.ID) + A("measurement", "@" + (M ? "measurement" : "status") + ":" + As.ID + ":" + Pt.Prop.ID + ":" + Pt.Value(T)));
                    B.Append(A("min", Pt.Min) + A("max", Pt.Max) + A("places", M ? Pt.Rule.Places : 0) + A("units", Pt.Units) + "/>");
                }
                if (As.Binding != null) B.Append(As.Binding.OuterXml);
                foreach (XmlElement X in As.Behaviours) B.Append(X.OuterXml);
                B.Append("</asset>");
            }
            return Reply.Xml(B.Append("</environment>").ToString());
        }

        /// <summary>Positions in the site frame: the floor-plan builder places assets under the floor, which it turns z up.</summary>
        Reply EnvDetail(Request R)
        {
            StringBuilder B = new StringBuilder("<environment" + A("id", R.Int("id", 1)) + ">");
            foreach (Asset As in R.Site.Scope(R.Int("id", 1)))
            {
                if (As.Pos == null) continue;
                B.Append("<asset" + A("id", As.ID) + A("name", As.Name) + (As.Model > 0 ? A("model", As.Model) : "") + A("position", As.ServerPos) + "/>");
            }
            return Reply.Xml(B.Append("</environment>").ToString());
        }

        string PropOf(string Type, string Inner)
        {
            Prop Pr = Data.Props.Find(X => X.Type == Type);
            return "<property" + A("type", Type) + A("id", Pr == null ? 0 : Pr.ID) + A("name", Pr == null ? Type : Pr.Name) + ">" + Inner + "</property>";
        }

        Reply All(Request R)
        {
            Asset As = R.Args.ContainsKey("artag") ? R.Site.Assets.Find(X => X.ArTag == R.Int("artag", -2)) : R.Site.Find(R.Int("asset"));
            if (As == null) return Reply.NotFound();
            double T = Now();
            StringBuilder B = new StringBuilder("<asset><id>" + As.ID + "</id><name>" + E(As.Name) + "</name><description>" + E(As.Description) + "</description>");
            B.Append("<EquipmentTag>" + E(As.Tag) + "</EquipmentTag><properties>");
            if (As.Pos != null) B.Append(PropOf("LOCATION", As.ServerPos + "|" + Data.Join(As.Scale) + "|" + Data.Join(As.Rot)));
            if (As.Model > 0) B.Append(PropOf("MODEL", "<modelid>" + As.Model + "</modelid><skinid>" + As.Skin + "</skinid><colour>#" + As.Colour + "</colour>"));
            foreach (Point Pt in As.Points)
            {
                B.Append("<property" + A("type", Pt.Prop.Type) + A("id", Pt.Prop.ID) + A("name", Pt.Prop.Name) + ">");
                if (Pt.Prop.Type == "MEASUREMENT")
                {
                    B.Append("<units>" + E(Pt.Units) + "</units><measurement" + A("external", Pt.Code) + ">" + E(Pt.Value(T)) + "</measurement>");
                    B.Append("<min>" + Pt.Min + "</min><max>" + Pt.Max + "</max>");
                }
                else
                {
                    B.Append("<on>" + E(Pt.Prop.On) + "</on><off>" + E(Pt.Prop.Off) + "</off><state" + A("external", Pt.Code) + ">" + E(Pt.Value(T)) + "</state>");
                }
                B.Append("</property>");
            }
            if (As.ArTag >= 0)
            {
                B.Append(PropOf("ARTAG", "<tagid>" + As.ArTag + "</tagid><area>" + E(As.Area) + "</area><position>" + As.ArPosition + "</position><scale>" + As.ArScale + "</scale><rotation>" + As.ArRotation + "</rotation>"));
            }
            if (As.IsoRel >= 0) B.Append(PropOf("ISOPOINT", ""));
            B.Append("</properties>");
            if (As.IsoRel >= 0) B.Append("<isolation><status>" + E(As.IsoStatus) + "</status></isolation>");
            B.Append("<secondaries>");
            foreach (Asset C in R.Site.Assets) if (C.Parent == As.ID) B.Append("<secondary" + A("id", C.ID) + A("title", C.Name) + "/>");
            B.Append("</secondaries><relationships>");
            foreach (Relation Rl in R.Site.Relations)
            {
                if (Rl.To == As.ID) B.Append("<r direction=\"1\"" + A("target", Rl.From) + A("id", Rl.Type) + "/>");
                if (Rl.From == As.ID) B.Append("<r direction=\"0\"" + A("target", Rl.To) + A("id", Rl.Type) + "/>");
            }
            B.Append("</relationships><alerts>");
            foreach (Alert L in As.Alerts) B.Append("<a" + A("name", L.Name) + A("status", Data.AlertState(As, L, T)) + "/>");
            B.Append("</alerts>");
            if (As.Binding != null) B.Append(As.Binding.OuterXml);
            return Reply.Xml(B.Append("</asset>").ToString());
        }

        /// <summary>Paths (driven by a property) and cameras; each group is a child with a non-empty source.</summary>
        Reply Details(Request R)
        {
            StringBuilder B = new StringBuilder("<details>");
            foreach (Asset As in R.Site.Scope(R.Int("id", 1)))
            {
                if (As.Path == null && As.Cameras.Count == 0) continue;
                B.Append("<asset" + A("id", As.ID) + ">");
                if (As.Path != null)
                {
                    B.Append("<c" + A("source", Data.Attr(As.Path, "p")) + "><path>");
                    foreach (XmlElement Pt in As.Path.ChildNodes.OfType())
                    {
                        bool Rel = Pt.HasAttribute("target");
                        B.Append("<p" + A("type", Rel ? "relative" : "absolute") + A("perc", Data.Attr(Pt, "perc", "0")));
                        B.Append(Rel ? A("offset", Data.Attr(Pt, "offset", "0,0,0")) + A("target", Data.Attr(Pt, "target")) : A("position", Data.Attr(Pt, "position", "0,0,0")));
                        B.Append("/>");
                    }
                    B.Append("</path></c>");
                }
                if (As.Cameras.Count > 0)
                {
                    B.Append("<c source=\"0\">");
                    foreach (XmlElement C in As.Cameras) B.Append(C.OuterXml);
                    B.Append("</c>");
                }
                B.Append("</asset>");
            }
            return Reply.Xml(B.Append("</details>").ToString());
        }

        /// <summary>Each asset lists the links that end on it; a chain runs from the source asset to it.</summary>
        Reply Relationships(Request R)
        {
            StringBuilder B = new StringBuilder("<relationships>");
            foreach (Asset As in R.Site.Scope(R.Int("id", 1)))
            {
                B.Append("<asset" + A("id", As.ID) + ">");
                foreach (Relation Rl in R.Site.Relations)
                {
                    if (Rl.To != As.ID) continue;
                    B.Append("<relationship" + A("from", Rl.From) + A("rel", Rl.Type) + ">");
                    if (Rl.Chain.Count >= 2)
                    {
                        B.Append("<chain>");
                        foreach (Link L in Rl.Chain) B.Append("<l" + A("id", L.ID) + A("anchor", L.Anchor > 0 ? "A:" + L.Anchor : "") + A("pos", L.Pos) + "/>");
                        B.Append("</chain>");
                    }
                    B.Append("</relationship>");
                }
                if (As.IsoRel >= 0) B.Append("<isolationpoint><r>" + As.IsoRel + "</r></isolationpoint>");
                B.Append("</asset>");
            }
            return Reply.Xml(B.Append("</relationships>").ToString());
        }

        Reply Alerts(Request R)
        {
            double T = Now();
            StringBuilder B = new StringBuilder("<alerts>");
            foreach (Asset As in R.Site.Scope(R.Int("id", 1)))
            {
                foreach (Alert L in As.Alerts) B.Append("<alert" + A("asset", As.ID) + A("name", L.Name) + A("state", Data.AlertState(As, L, T)) + "/>");
            }
            return Reply.Xml(B.Append("</alerts>").ToString());
        }

        Reply Tags(Request R)
        {
            StringBuilder B = new StringBuilder("<tags>");
            foreach (Asset As in R.Site.Scope(R.Int("id", 1)))
            {
                foreach (string S in As.Tags) B.Append("<tag" + A("asset", As.ID) + A("name", S) + "/>");
            }
            return Reply.Xml(B.Append("</tags>").ToString());
        }

        /// <summary>An empty position means the asset has no location yet; no model attribute means no model.</summary>
        Reply VeDetail(Request R)
        {
            StringBuilder B = new StringBuilder("<assets>");
            foreach (Asset As in R.Site.Assets)
            {
                if (R.Args.ContainsKey("onlyid") && As.ID != R.Int("onlyid")) continue;
                B.Append("<asset" + A("id", As.ID) + A("name", As.Name) + A("position", As.ServerPos) + (As.Model > 0 ? A("model", As.Model) : "") + "/>");
            }
            return Reply.Xml(B.Append("</assets>").ToString());
        }

        Reply Search(Request R)
        {
            string Q = R.Get("q").Trim().ToLowerInvariant();
            StringBuilder B = new StringBuilder("<results>");
            foreach (Asset As in R.Site.Assets)
            {
                bool Name = (As.Name + " " + As.Tag).ToLowerInvariant().Contains(Q);
                bool Tag = As.Tags.Exists(S => S.ToLowerInvariant().Contains(Q));
                if (!Name && !Tag) continue;
                B.Append("<result" + A("id", As.ID) + A("type", Name ? "asset" : "tag") + A("fullname", R.Site.FullName(As)) + ">" + E(As.Name) + "</result>");
            }
            return Reply.Xml(B.Append("</results>").ToString());
        }

        Reply Events(Request R)
        {
            string Q = R.Get("q").Trim().ToLowerInvariant();
            StringBuilder B = new StringBuilder("<events>");
            foreach (Event Ev in R.Site.Events)
            {
                if (!Ev.Name.ToLowerInvariant().Contains(Q)) continue;
                B.Append("<event" + A("name", Ev.Name) + A("start", Ev.Start.ToString("yyyy-MM-dd HH:mm:ss")) + A("end", Ev.End.ToString("yyyy-MM-dd HH:mm:ss")) + "/>");
            }
            return Reply.Xml(B.Append("</events>").ToString());
        }

        #endregion

        #region Appearance catalogue

        static List<string> Distinct(IEnumerable<Model> L, Func<Model, string> F)
        {
            List<string> R = new List<string>();
            foreach (Model M in L) if (!R.Contains(F(M))) R.Add(F(M));
            return R;
        }

        static string Options(string Tag, List<string> L, string Selected)
        {
            StringBuilder B = new StringBuilder();
            foreach (string S in L) B.Append("<" + Tag + (S == Selected ? " selected=\"\"" : "") + ">" + E(S) + "</" + Tag + ">");
            return B.ToString();
        }

        /// <summary>Category, type, style, version (model) and skin lists, the saved choice of an asset, and saving one.</summary>
        Reply Models(Request R)
        {
            string Cat = R.Get("cat"), Type = R.Get("type"), Style = R.Get("style");
            List<Model> In = Data.Models.FindAll(M => (Cat == "" || M.Category == Cat) && (Type == "" || M.Type == Type) && (Style == "" || M.Style == Style));
            StringBuilder B = new StringBuilder("<models>");
            if (R.Args.ContainsKey("asset"))
            {
                Asset As = R.Site.Find(R.Int("asset"));
                if (As == null) return Reply.NotFound();
                if (R.Args.ContainsKey("value"))
                {
                    string[] V = R.Get("value").Split('|');
                    As.Model = int.Parse(V[0]);
                    if (V.Length > 1) As.Skin = int.Parse(V[1]);
                    if (V.Length > 2) As.Colour = V[2].TrimStart('#').ToUpperInvariant();
                    return Ok();
                }
                Model Cur = Data.FindModel(As.Model);
                if (Cur == null) return Reply.Xml(B.Append(Options("option", Distinct(Data.Models, M => M.Category), null)).Append("</models>").ToString());
                B.Append("<categories>" + Options("c", Distinct(Data.Models, M => M.Category), Cur.Category) + "</categories>");
                B.Append("<existing><model>" + Cur.ID + "</model><skin>" + As.Skin + "</skin><colour>#" + As.Colour + "</colour></existing>");
                List<Model> Cs = Data.Models.FindAll(M => M.Category == Cur.Category);
                B.Append("<types>" + Options("t", Distinct(Cs, M => M.Type), Cur.Type) + "</types>");
                Cs = Cs.FindAll(M => M.Type == Cur.Type);
                B.Append("<styles>" + Options("s", Distinct(Cs, M => M.Style), Cur.Style) + "</styles><versions>");
                foreach (Model M in Cs.FindAll(X => X.Style == Cur.Style)) B.Append("<v" + A("value", M.ID) + (M == Cur ? " selected=\"\"" : "") + ">" + E(M.Name) + "</v>");
                B.Append("</versions><skins>");
                foreach (int S in Cur.Skins) B.Append("<s" + A("value", S) + (S == As.Skin ? " selected=\"\"" : "") + ">" + E(Data.FindSkin(S).Name) + "</s>");
                return Reply.Xml(B.Append("</skins></models>").ToString());
            }
            if (R.Args.ContainsKey("model"))
            {
                Model M = Data.FindModel(R.Int("model"));
                if (M != null) foreach (int S in M.Skins) B.Append("<option" + A("value", S) + ">" + E(Data.FindSkin(S).Name) + "</option>");
            }
            else if (R.Args.ContainsKey("style"))
            {
                foreach (Model M in In) B.Append("<option" + A("value", M.ID) + ">" + E(M.Name) + "</option>");
            }
            else
            {
                Func<Model, string> Field = M => M.Category;
                if (R.Args.ContainsKey("type")) Field = M => M.Style;
                else if (R.Args.ContainsKey("cat")) Field = M => M.Type;
                B.Append(Options("option", Distinct(In, Field), null));
            }
            return Reply.Xml(B.Append("</models>").ToString());
        }

        #endregion

        #region Values and pages

        /// <summary>One point's current value, for polled text readouts.</summary>
        Reply Value(Request R)
        {
            Asset As = R.Site.Find(R.Int("asset"));
            Point Pt = As == null ? null : As.Points.Find(X => X.Prop.ID == R.Int("property"));
            if (Pt == null) return Reply.NotFound();
            return Reply.Xml("<value><measurement>" + E(Pt.Value(Now())) + "</measurement><units>" + E(Pt.Units) + "</units><min>" + Pt.Min + "</min><max>" + Pt.Max + "</max></value>");
        }

        /// <summary>The dashboard, trend and measurement links the client opens in a browser: a plain page of current values.</summary>
        Reply Page(Request R)
        {
            string[] S = (R.Path.Trim('/') + "/0/0/0/0").Split('/');
            int Id, Prop;
            int.TryParse(S[S[0] == "chart" ? 3 : 1], out Id);
            int.TryParse(S[0] == "chart" ? S[4] : S[0] == "measurement" ? S[2] : "0", out Prop);
            Asset As = R.Site.Find(R.Path.EndsWith(".php") ? R.Int("id") : Id);
            if (As == null) return Reply.NotFound();
            StringBuilder B = new StringBuilder("<html><body><h1>" + E(As.Name) + "</h1><p>" + E(As.Description) + "</p><table>");
            foreach (Point Pt in As.Points)
            {
                if (Prop == 0 || Pt.Prop.ID == Prop) B.Append("<tr><td>" + E(Pt.Prop.Name) + "</td><td>" + E(Pt.Value(Now()) + Pt.Units) + "</td></tr>");
            }
            return Reply.Html(B.Append("</table></body></html>").ToString());
        }

        #endregion

        #region Editing

        /// <summary>Copies the bindings and behaviours of one asset onto another.</summary>
        Reply CopyBehaviours(Request R)
        {
            Asset From = R.Site.Find(R.Int("from")), To = R.Site.Find(R.Int("to"));
            if (From == null || To == null) return Reply.NotFound();
            To.Binding = From.Binding == null ? null : (XmlElement)From.Binding.CloneNode(true);
            if (To.Binding != null)
            {
                foreach (XmlElement I in To.Binding.ChildNodes.OfType())
                {
                    if (I.GetAttribute("boundto") == From.ID.ToString()) I.SetAttribute("boundto", To.ID.ToString());
                }
            }
            To.Behaviours = From.Behaviours.ConvertAll(X => (XmlElement)X.CloneNode(true));
            return Ok();
        }

        /// <summary>
        /// Both send the server frame (x, y on plan, z up): the editor with Euler angles, the placement tool (which
        /// places under the floor turned z up) with a quaternion.
        /// </summary>
        Reply SetLocation(Request R, bool ClientFrame)
        {
            Asset As = R.Site.Find(R.Int("id"));
            if (As == null) return Reply.NotFound();
            double[] V = Data.Vec(R.Get("position"));
            As.Pos = V;
            if (R.Get("rotation") != "") As.Rot = ClientFrame ? Data.Vec(R.Get("rotation")) : Data.Euler(Data.Vec(R.Get("rotation")));
            if (R.Get("scale") != "") As.Scale = Data.Vec(R.Get("scale"));
            if (!ClientFrame) As.Offsets = R.Get("offsets") == "" ? null : R.Get("offsets");
            return Ok();
        }

        /// <summary>
        /// Stores a drawn link. Either "points" = "A-from:x,y,z|x,y,z|…|A-to:x,y,z" with "rel", or world points
        /// "(x, y, z)|…" with spoint/epoint. Replies one "linkId=Condition|x,y,z" line per link.
        /// </summary>
        Reply SaveConnection(Request R)
        {
            int From = R.Int("fromid"), To = R.Int("toid"), Type = R.Int("rel");
            if (!Data.Relationships.Exists(X => X.GetAttribute("id") == Type.ToString())) Type = Data.Int(Data.Relationships[0], "id");
            Relation N = new Relation { From = From, To = To, Type = Type };
            string[] Pts = R.Get("points").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder Out = new StringBuilder();
            for (int i = 0; i < Pts.Length; i++)
            {
                Link L = new Link { ID = Data.NextLink++ };
                string Pos = Pts[i];
                if (Pos.StartsWith("A-"))
                {
                    L.Anchor = int.Parse(Pos.Substring(2, Pos.IndexOf(':') - 2));
                    Pos = Pos.Substring(Pos.IndexOf(':') + 1);
                }
                double[] V = Data.Vec(Pos);
                L.Pos = Data.Join(V);
                string Shown = L.Pos;
                if (R.Args.ContainsKey("spoint") && (i == 0 || i == Pts.Length - 1))
                {
                    L.Anchor = i == 0 ? From : To;
                    Asset At = R.Site.Find(L.Anchor);
                    if (At != null && At.Pos != null) L.Pos = Data.Join(new[] { V[0] - At.Pos[0], V[1] - At.Pos[2], V[2] - At.Pos[1] });
                }
                N.Chain.Add(L);
                Out.Append(L.ID + "=" + (L.Anchor > 0 ? "A-" + L.Anchor : "") + "|" + Shown + "\n");
            }
            R.Site.Relations.RemoveAll(X => X.From == From && X.To == To && X.Type == Type);
            R.Site.Relations.Add(N);
            return Reply.Text(Out.ToString());
        }

        #endregion
    }
}
