using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;

/// <summary>
/// The viewer's builder. It builds around one asset as DynamicEnvBuild does, from the same
/// requests, but places every asset at its site position, centred on the focus asset, reads FBX
/// models as well as OBJ, and creates each asset's configured behaviours once all are built.
/// </summary>
public class OptimisedEnvBuild : DynamicEnvBuild
{
    // Site Y runs against the scene's z axis.
    public bool InvertY;
    // Names of the properties the built assets carry.
    public List<string> PropertiesPresent = new List<string>();

    Dictionary<int, XmlNode> AssetData = new Dictionary<int, XmlNode>();
    XmlDocument Framed;
    List<DynamicBehaviour.Created> Behaviours = new List<DynamicBehaviour.Created>();

    public static Vector3 StrToVector(string S)
    {
        string[] Bits = S.Trim('(', ')', ' ').Split(new char[] { ',' });
        return new Vector3(float.Parse(Bits[0], CultureInfo.InvariantCulture), float.Parse(Bits[1], CultureInfo.InvariantCulture), float.Parse(Bits[2], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The world bounds of every renderer in G and below; an empty box at G when there is none.
    /// </summary>
    public static Bounds GetRendererBoundsFor(GameObject G)
    {
        Bounds B = new Bounds(G.transform.position, Vector3.zero);
        bool Any = false;
        foreach (Renderer R in G.GetComponentsInChildren<Renderer>())
        {
            if (Any)
            {
                B.Encapsulate(R.bounds);
            }
            else
            {
                B = R.bounds;
                Any = true;
            }
        }
        return B;
    }

    /// <summary>
    /// Throws the environment away and builds it again around another asset, such as a part of
    /// the one shown now.
    /// </summary>
    public void ReloadAround(string AssetID, string Name)
    {
        Debug.Log("Rebuilding Environment Around " + Name + " (" + AssetID + ")");
        foreach (DynamicBehaviour.Created C in Behaviours)
        {
            if (C.Behaviours != null)
            {
                foreach (MonoBehaviour M in C.Behaviours)
                {
                    // The grid belongs to the scene, so it is only hidden.
                    if (M is GridCreator)
                        M.gameObject.SetActive(false);
                    else if (M != null)
                        Destroy(M);
                }
            }
            if (C.Objects != null)
            {
                foreach (GameObject O in C.Objects)
                {
                    if (O != null)
                        Destroy(O);
                }
            }
        }
        Behaviours.Clear();
        AssetData.Clear();
        PropertiesPresent.Clear();
        Framed = null;
        // The start-up script has run already.
        AutoScript = string.Empty;
        Rebuild(int.Parse(AssetID));
    }

    static double[] SitePoint(string S)
    {
        string[] Bits = S.Split(new char[] { ',' });
        return new double[] { double.Parse(Bits[0]), double.Parse(Bits[1]), double.Parse(Bits[2]) };
    }

    /// <summary>
    /// Reads the site frame from the asset list's root (yup, height, inverty) and centres it on
    /// the focus asset's position.
    /// </summary>
    void Frame(XmlDocument Doc)
    {
        Framed = Doc;
        EnvironmentConstraints EC = DataCore.GetCore().GetComponent<EnvironmentConstraints>();
        if (EC == null)
        {
            EC = DataCore.GetCore().AddComponent<EnvironmentConstraints>();
        }
        XmlElement Root = Doc.DocumentElement;
        EC.YUp = Root.GetAttribute("yup") == "1";
        EC.Height = Root.HasAttribute("height") ? float.Parse(Root.GetAttribute("height")) : 0;
        if (Root.HasAttribute("inverty"))
        {
            InvertY = Root.GetAttribute("inverty") == "1";
        }
        EC.OffsetX = 0;
        EC.OffsetY = 0;
        EC.OffsetZ = 0;
        foreach (XmlElement Asset in Doc.GetElementsByTagName("asset"))
        {
            if (Asset.GetAttribute("id") == AroundAsset.ToString() && Asset.HasAttribute("position"))
            {
                double[] P = SitePoint(Asset.GetAttribute("position"));
                EC.OffsetX = P[0];
                EC.OffsetY = P[1];
            }
        }
    }

    /// <summary>
    /// Moves the placeholder, which the model takes the place of, to the asset's site position
    /// "X,Y,Z" (Z up), rotation (Euler degrees) and scale.
    /// </summary>
    protected override void Placed(GameObject Placeholder, XmlNode Data)
    {
        if (Data.OwnerDocument != Framed)
        {
            Frame(Data.OwnerDocument);
        }
        XmlElement E = (XmlElement)Data;
        int ID;
        int.TryParse(E.GetAttribute("id"), out ID);
        AssetData[ID] = Data;
        EnvironmentConstraints EC = DataCore.GetCore().GetComponent<EnvironmentConstraints>();
        if (E.HasAttribute("position"))
        {
            // The inverse of the editor's save: site (X, Y, Z) is scene (X, Z, ±Y) less the offsets.
            double[] P = SitePoint(E.GetAttribute("position"));
            double Z = InvertY ? EC.OffsetY - P[1] : P[1] - EC.OffsetY;
            Placeholder.transform.position = new Vector3((float)(P[0] - EC.OffsetX), (float)(P[2] - EC.OffsetZ), (float)Z);
        }
        if (E.HasAttribute("rotation"))
        {
            Placeholder.transform.rotation = Quaternion.Euler(StrToVector(E.GetAttribute("rotation")));
        }
        if (E.HasAttribute("scale"))
        {
            Placeholder.transform.localScale = StrToVector(E.GetAttribute("scale"));
        }
    }

    // The assets already stand at their site positions.
    protected override void Layout(string Relationship)
    {
    }

    protected override void Finishing()
    {
        foreach (ObjectIndex OI in Created)
        {
            XmlNode Data;
            if (AssetData.TryGetValue(OI.ID, out Data))
            {
                foreach (XmlNode N in Data.ChildNodes)
                {
                    if (N.Name == "value")
                        AddStatus(N, OI);
                }
            }
            foreach (SharedProperty SP in OI.G.GetComponentsInChildren<SharedProperty>())
            {
                if (!PropertiesPresent.Contains(SP.Name))
                    PropertiesPresent.Add(SP.Name);
            }
        }
        foreach (ObjectIndex OI in Created)
        {
            XmlNode Data;
            if (!AssetData.TryGetValue(OI.ID, out Data))
                continue;
            foreach (XmlNode N in Data.ChildNodes)
            {
                if (N.Name == "behaviour")
                    AddBehaviour(N, OI.G);
            }
        }
    }

    /// <summary>
    /// The base builder keeps only measurements; a STATUS value (Running, Open) becomes a live
    /// variable as well, so that behaviours can be switched by it.
    /// </summary>
    void AddStatus(XmlNode N, ObjectIndex OI)
    {
        string Type;
        string Name = PropertyName(int.Parse(N.Attributes["id"].Value), out Type);
        if (Type != "STATUS")
            return;
        string[] Bits = N.Attributes["measurement"].Value.Split(new char[] { ':' });
        SharedVariable SV = OI.G.AddComponent<SharedVariable>();
        SV.Name = Name;
        SV.Format = "|0=Off|1=On";
        SV.Maximum = 1;
        SV.Value = Bits[0].StartsWith("@") ? (Bits.Length > 3 ? Bits[3] : "0") : Bits[0];
        if (Bits[0].StartsWith("@") && Mode == BuildMode.Interactive)
        {
            DataCore.GetCore().GetComponent<DynamicServerSource>().AddData(SV, OI.ID + ":" + N.Attributes["id"].Value + ":" + Bits[0].Substring(1), true);
        }
        // Its rings, in both states; the ring textures come from the server by property.
        int ID = int.Parse(N.Attributes["id"].Value);
        List<PropertyDisplay.Digital> Digitals = DataCore.GetCore().GetComponent<PropertyDisplay>().Digitals;
        if (!Digitals.Exists(D => D.ID == ID))
            Digitals.Add(new PropertyDisplay.Digital { ID = ID, RingMode = 2 });
        // An asset not yet placed on the site gets no ring.
        if (!((XmlElement)N.ParentNode).HasAttribute("position"))
            return;
        RingThing Rings = OI.G.GetComponent<RingThing>();
        if (Rings == null)
        {
            Rings = OI.G.AddComponent<RingThing>();
            Rings.RingBase = DataCore.LoadDefaultPrefab("RingBase");
        }
        Rings.AddDigital(SV, ID, "Off", "On");
    }

    /// <summary>
    /// Creates the DynamicBehaviour (or adds the Interaction) named by the type attribute on G.
    /// Every other attribute sets the public field of the same name, in any case; attributes that
    /// name no field go to other.
    /// </summary>
    void AddBehaviour(XmlNode N, GameObject G)
    {
        string TypeName = ((XmlElement)N).GetAttribute("type");
        Type T = Type.GetType(TypeName);
        // An interaction (Look Inside) is the asset's own component, offered among its actions.
        if (T != null && typeof(Interaction).IsAssignableFrom(T))
        {
            Behaviours.Add(new DynamicBehaviour.Created(new MonoBehaviour[] { (MonoBehaviour)G.AddComponent(T) }));
            return;
        }
        if (T == null || !typeof(DynamicBehaviour).IsAssignableFrom(T))
        {
            Debug.LogError("Unknown Behaviour " + TypeName + " On " + G.name);
            return;
        }
        DynamicBehaviour B = (DynamicBehaviour)Activator.CreateInstance(T);
        B.gameObject = G;
        try
        {
            foreach (XmlAttribute A in N.Attributes)
            {
                if (A.Name == "type")
                    continue;
                FieldInfo F = T.GetField(A.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (F == null || F.Name == "gameObject" || F.Name == "other")
                {
                    B.other[A.Name] = A.Value;
                    continue;
                }
                switch (F.FieldType.Name)
                {
                    case "String":
                        F.SetValue(B, A.Value);
                        break;
                    case "Single":
                        F.SetValue(B, float.Parse(A.Value));
                        break;
                    case "Int32":
                        F.SetValue(B, int.Parse(A.Value));
                        break;
                    case "Boolean":
                        F.SetValue(B, A.Value == "1" || A.Value.ToLower() == "true");
                        break;
                    default:
                        B.other[A.Name] = A.Value;
                        break;
                }
            }
            // Hidden assets stay visible but ghosted while editing.
            FieldInfo Editing = T.GetField("EditorMode");
            if (Editing != null && Mode == BuildMode.Editing)
            {
                Editing.SetValue(B, true);
            }
            DynamicBehaviour.Created C = B.Apply();
            if (C != null)
            {
                Behaviours.Add(C);
            }
        }
        catch (Exception E)
        {
            Debug.LogError("Behaviour " + TypeName + " On " + G.name + " Failed - " + E.Message);
        }
    }
}
