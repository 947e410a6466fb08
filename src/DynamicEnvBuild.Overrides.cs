using UnityEngine;
using System.Xml;

// The points where a builder derived from DynamicEnvBuild (OptimisedEnvBuild) takes over, and the
// reset for building again around another asset.
public partial class DynamicEnvBuild
{
    /// <summary>
    /// Called for each asset's placeholder as the asset list is read; Data is its &lt;asset&gt; node.
    /// </summary>
    protected virtual void Placed(GameObject Placeholder, XmlNode Data)
    {
    }

    /// <summary>
    /// Builds a model from the text getobjmodel returned: FBX text (it starts with ';') keeps its
    /// parts and animation takes; anything else is OBJ. The parts are drawn in the asset material,
    /// which the root takes as well.
    /// </summary>
    protected virtual GameObject CreateModel(string S)
    {
        GameObject G = null;
        if (S.Length > 0 && S[0] == ';')
        {
            G = FBXCreator.CreateFromText(S, false);
        }
        if (G == null)
        {
            G = OBJCreator.CreateFromText(S, "AssetInfo", false);
        }
        G.name = "AssetInfo";
        foreach (Renderer R in G.GetComponentsInChildren<Renderer>())
        {
            R.sharedMaterial = Asset;
        }
        return G;
    }

    /// <summary>
    /// Arranges the built assets around the focus asset along the given relationship.
    /// </summary>
    protected virtual void Layout(string Relationship)
    {
        DynamicLayoutManager DLM = DataCore.GetCore().GetComponent<DynamicLayoutManager>();
        DLM.FocusOn(AroundAsset, Relationship);
    }

    /// <summary>
    /// The name of a configured property, with its type (MEASUREMENT, STATUS ...); null when unknown.
    /// </summary>
    protected string PropertyName(int ID, out string Type)
    {
        PropertyInfo P = PropertyList.Find(X => X.ID == ID);
        Type = P == null ? null : P.TypeName;
        return P == null ? null : P.Name;
    }

    /// <summary>
    /// Called once everything is built and related, just before loading is reported finished.
    /// </summary>
    protected virtual void Finishing()
    {
    }

    /// <summary>
    /// Throws away the built environment and starts again around another asset; Update starts the
    /// new build on its next frame.
    /// </summary>
    protected void Rebuild(int Asset)
    {
        StopAllCoroutines();
        foreach (ObjectIndex OI in Created)
        {
            if (OI.G != null)
                Destroy(OI.G);
        }
        foreach (ObjectDetail OD in ObjectsPresent)
        {
            if (OD.Temporary != null)
                Destroy(OD.Temporary);
        }
        if (ObjectBase != null)
            Destroy(ObjectBase);
        if (Environment != null)
            Destroy(Environment);
        DynamicServerSource Source = DataCore.GetCore().GetComponent<DynamicServerSource>();
        if (Source != null)
            Source.Clear();
        ObjectBase = null;
        Environment = null;
        Created.Clear();
        ObjectsPresent.Clear();
        CachedModels.Clear();
        ToBind.Clear();
        Relations.Clear();
        Relationships.Clear();
        PropertyList.Clear();
        TextureList.Clear();
        Initialised = false;
        Loadable = false;
        Loading = false;
        Complete = false;
        ConfigLoaded = false;
        RelationshipsAdded = false;
        ObjectsShown = false;
        TextureLoading = false;
        InitialTotal = 0;
        FadeIn = 0;
        IsLoading = true;
        AroundAsset = Asset;
    }
}
