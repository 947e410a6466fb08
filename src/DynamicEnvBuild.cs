/*
 * Builds a 3D environment at runtime from XML served over HTTP. Load first requests the system
 * configuration, which fills the property types, relationship types and display modes. It then
 * requests the environment, and StartConstruction gives each asset a placeholder sphere and puts
 * it on the ObjectsPresent queue. Update takes that queue one asset at a time, and the Loading
 * flag keeps only one model build in flight while each placeholder becomes a cached, OBJ or
 * asset-bundle model. Once the queue is empty the objects are activated and bound, and path
 * details, relationships, textures, alerts and tags are fetched, each finding its objects by asset
 * ID in Created. OnGUI covers the screen with a progress bar until Complete is set, then fades the
 * cover out.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System;

// This will incrementally load and bind objects from a web tool instead of a config file.
public partial class DynamicEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Asset ID whose environment is requested. Load copies it into EnvironmentAsset, and StartFade
    /// looks for the object with this ID to focus the view on once the build is done.
    /// </summary>
    public int AroundAsset = 1;
    /// <summary>
    /// Start stores the running instance here. Each later Start overwrites it, so it holds the most
    /// recently started builder.
    /// </summary>
    public static DynamicEnvBuild Bob;
    private GameObject Environment;
    private string ServerName;
    /// <summary>
    /// Set when Load starts the configuration request, so that Start and the per-frame check in
    /// Update start the build only once.
    /// </summary>
    private bool Initialised = false;
    private GameObject ObjectBase;
    /// <summary>
    /// True from the end of StartConstruction until the queue is drained; Update advances the build
    /// queue only while this is set.
    /// </summary>
    private bool Loadable = false;
    /// <summary>
    /// True while one queued asset is being built or downloaded. Update starts the next asset only
    /// after GetObjectModel, RequestObjectModel or LoadBoundDetails has cleared it again.
    /// </summary>
    private bool Loading = false;
    private Vector3 Location;
    private Vector3 Scaling;
    private Quaternion Facing;
    private int ItemID;
    private bool ConfigLoaded = false;
    private bool EnvLoaded = false;
    /// <summary>
    /// Set once the build queue has emptied. It lets OnGUI start the fade, and it triggers the
    /// one-off follow-up requests in Update.
    /// </summary>
    private bool Complete = false;
    [HideInInspector]
    public bool IsLoading = true;
    /// <summary>
    /// Denominator of the progress bar: the queue length when construction finished, raised by
    /// OnGUI if the queue later grows past it.
    /// </summary>
    private int InitialTotal = 0;
	public Material DrawnIn;
	public Material Asset;
    public LayerMask InteractionLayer;
    /// <summary>
    /// Layer given to every built object, to its children and to objects carrying a SharedProperty.
    /// </summary>
    public int LayerNumber;
    public int EnvironmentLayerNumber;
    public GameObject Lightbulb;
    public Shader DefaultAlarmShader;
    public string DefaultAlarmAnimation;
    public Texture Black;
    public Texture White;
    /// <summary>
    /// Fade state used by OnGUI: 0 means the fade has not started, a positive value is the
    /// Time.time at which it started, and -1 means it has finished.
    /// </summary>
    private float FadeIn = 0;
    /// <summary>
    /// In Editing mode, LoadTextures gives this material to every object whose skin ID is -1.
    /// </summary>
    public Material EditorInvisibleMaterial;
    private bool AnySubscriptions = false;
    /// <summary>
    /// When non-empty, this is passed to DisplayUI.RunWebScript on the main camera once
    /// AddRelationships has finished.
    /// </summary>
    public string AutoScript = string.Empty;
    private XmlDocument LoadingDoc;
    private bool RelationshipsAdded = false;
    private bool ObjectsShown = false;
    private bool TextureLoading = false;
    /// <summary>
    /// Stays -1 until Load copies AroundAsset into it. The details, relationship, alert and tag
    /// requests all use this ID.
    /// </summary>
    private int EnvironmentAsset = -1;
    public enum BuildMode
    {
        Interactive,    // This will subscribe to the serverside data, display colours and build all chains.
        Editing        // This will just construct all objects as passive, in error colours and add chains, not subscribe to transformation, and support dupes.
    }
    /// <summary>
    /// Interactive registers '@' measurements with the live data source and loads alerts. Editing
    /// skips that registration and hides objects with skin -1 behind EditorInvisibleMaterial.
    /// </summary>
    public BuildMode Mode = BuildMode.Interactive;
    /// <summary>
    /// ShowObjects sets this, and LoadObject and CopyProperties fetch it when it is still null;
    /// Load and LoadBoundDetails look the source up into locals of their own.
    /// </summary>
    DynamicServerSource DSS;
    public Texture2D ScaleZeroBased;
    public Texture2D ScaleZeroCenter;
    public Texture2D ScaleDifferential;

    /// <summary>
    /// Every built object paired with its asset ID. Later stages search it front to back, so when
    /// an ID appears twice the first entry wins.
    /// </summary>
    public List<ObjectIndex> Created = new List<ObjectIndex>();
    /// <summary>
    /// Relationship types read from the configuration. AddRelationships turns them into RelDetail
    /// records, and FetchRelationships checks them for the energy flag.
    /// </summary>
    private List<RelationInfo> Relationships = new List<RelationInfo>();


    /// <summary>
    /// Pairs an asset ID with the scene object built for it.
    /// </summary>
    public class ObjectIndex
    {
        public int ID;
        public GameObject G;
       
        public ObjectIndex(int IDn, GameObject GO)
        {
            ID = IDn;
            G = GO;
        }
    }

    /// <summary>
    /// One relationship type from the configuration. Passes holds comma-separated property IDs,
    /// which AddRelationships maps to names. Energy is true whenever the energy attribute is
    /// present, whatever its value.
    /// </summary>
    private class RelationInfo
    {
        public int ID;
        public string Name;
        public string UpName;
        public string DownName;
        public string Passes;
        public string TypeName;
        /// <summary>
        /// Always replaced by LoadSysConfig: with the parsed colour attribute, or with white if
        /// that fails.
        /// </summary>
        public Color Colour = new Color(1.0f, 0.0f, 0.0f, 0.0f);
        public bool Energy = false;
    }

    /// <summary>
    /// The first object built from a model, kept so that later uses of the same model can be cloned
    /// instead of downloaded again. WasBundle records that it came from an asset bundle.
    /// </summary>
    private class ModelCacheDetail
    {
        public GameObject Model;
        public bool WasBundle;

        public ModelCacheDetail(GameObject G,bool Bundle)
        {
            Model = G;
            WasBundle = Bundle;
        }
    }


    /// <summary>
    /// Keyed by model ID and filled by RequestObjectModel. The stored object is the scene object
    /// just built for an asset, so a clone also copies its current components; CopyProperties then
    /// rewrites the per-asset values.
    /// </summary>
    Dictionary<int, ModelCacheDetail> CachedModels = new Dictionary<int, ModelCacheDetail>();

    /// <summary>
    /// This holds information about model objects that will be added to the environment
    /// </summary>
    private class ObjectDetail
    {
        public string Name;
        public int ID;
        /// <summary>
        /// Zero when the asset XML has no model attribute. GetObjectModel then keeps the
        /// placeholder as the final object.
        /// </summary>
        public int ModelID;
        /// <summary>
        /// The placeholder sphere. It is replaced by the model object, its children move across,
        /// and it is destroyed.
        /// </summary>
        public GameObject Temporary;
        public enum ObjectStyle
        {
            plain,
            assetbundle,
            bound
        }
        /// <summary>
        /// Defaults to plain, the first member; LoadObjectBindings marks the entries it queues as
        /// bound.
        /// </summary>
        public ObjectStyle Style;
        /// <summary>
        /// The asset's XML node, read later by LoadObject and CopyProperties for colour, skin and
        /// values.
        /// </summary>
        public XmlNode Data;
    }
    /// <summary>
    /// Build queue. Update removes its head each step, RequestObjectModel removes entries that
    /// share the model it just downloaded, and LoadBoundDetails removes the head when it finishes.
    /// </summary>
    List<ObjectDetail> ObjectsPresent = new List<ObjectDetail>();

    private class BindingAssetProperty
    {
        public int ID;
        /// <summary>
        /// A value starting with '@' names a live source, and ApplyBinding registers it with the
        /// data source.
        /// </summary>
        public string Value;
        /// <summary>
        /// x holds the minimum and y the maximum; ApplyBinding copies them onto the bound variable.
        /// </summary>
        public Vector2 Range;
        public string Format;
    }
    private class BindingAssetDetail
    {
        public string Name;
        public int ID;
        public List<BindingAssetProperty> Properties = new List<BindingAssetProperty>();
    }
    /// <summary>
    /// Looked up by ApplyBinding with the bound asset ID. When no entry matches, that asset's
    /// details are fetched from the server instead.
    /// </summary>
    List<BindingAssetDetail> Assets = new List<BindingAssetDetail>();

    private class BindingProperty
    {
        /// <summary>
        /// Name of the SharedVariable on the model part, matched against the binding's property ID.
        /// </summary>
        public string ModelProperty;
        public int ARDIProperty;
        public string Format;
        public float Min;
        public float Max;
    }
    /// <summary>
    /// This holds information about instructions for binding an already present object to an ARDI asset and property
    /// </summary>
    private class BindingInstructions
    {
        public int AssetID;
        public int BoundTo;
        /// <summary>
        /// Slash-separated child names leading from the asset's root object to the part being
        /// bound; FollowPath walks it.
        /// </summary>
        public string SubComponent;
        public List<BindingProperty> BP;
    }
    /// <summary>
    /// Filled by StartConstruction from each asset's binding nodes. ShowObjects applies it, and
    /// LoadDetails reads it to map path sources onto model properties.
    /// </summary>
    List<BindingInstructions> ToBind = new List<BindingInstructions>();

    /// <summary>
    /// An object to be reparented under a placeholder once all placeholders exist. Parent is the
    /// owning asset's ID, and Pos, Rot and Scale are local values.
    /// </summary>
    private class ChildObjectInfo
    {
        public GameObject G;
        public Vector3 Pos;
        public Quaternion Rot;
        public Vector3 Scale;
        public int Parent;
    }

    // This holds information about details in the dynamic build in memory
    private class PropertyInfo
    {
        /// <summary>
        /// Property ID used in the asset value nodes, the path sources and relationship Passes
        /// lists.
        /// </summary>
        public int ID;
        public string Name;
        public string TypeName;
    }
    /// <summary>
    /// Property definitions from the configuration. They turn property IDs into names and types
    /// while values, path sources and relationship flows are parsed.
    /// </summary>
    List<PropertyInfo> PropertyList = new List<PropertyInfo>();

    // This holds information about details in the dynamic build in memory
    private class RelInfo
    {
        /// <summary>
        /// Asset IDs at the two ends: from is the other asset, to is the asset whose node listed
        /// the relationship.
        /// </summary>
        public int from;
        public int to;
        public int type;
    }
    /// <summary>
    /// Instance links read by FetchRelationships. AddRelationships turns each one whose type is
    /// known into a pair of RelatedTo components.
    /// </summary>
    List<RelInfo> Relations = new List<RelInfo>();

    // Loading/Temporary Details
    private class TextureDetail
    {
        public GameObject Ob;
        /// <summary>
        /// Base colour, written to the material's _Colour property by LoadTextures.
        /// </summary>
        public Color Colour;
    }
    /// <summary>
    /// Skin ID mapped to every object using that skin, so each skin's textures are requested once
    /// per group and applied to all of its objects.
    /// </summary>
    Dictionary<int,List<TextureDetail>> TextureList = new Dictionary<int,List<TextureDetail>>();

    /// <summary>
    /// Overload for copying an asset that is already registered in the environment.
    /// It currently creates nothing and returns null.
    /// </summary>
    /// <param name="AssetID">The database ID of the asset to copy</param>
    /// <returns></returns>
    public GameObject Instantiate(int AssetID)
    {
        return null;
    }

    /// <summary>
    /// This function can be used to add a new prefab, from a model, that isn't loaded from the server's asset list as
    /// the Envbuild routine does. It allows scripts to add new entities based on registered assets into the environment during runtime
    /// without doing another load.
    /// 
    /// Usage example:
    /// 
    ///  GameObject New = Instantiate(1234,"Fridge",567,332);
    /// 
    /// where 1234 could be the ID of a chain point asset, 567 the ID of a fridge model and 332 the ID of a stainless steel skin
    /// 
    /// If the model has not been cached yet, a plain cube carrying the asset identity is returned instead.
    /// 
    /// </summary>
    public GameObject Instantiate(int AssetID, string Name, int ModelID, int SkinID)
    {
        // A cached model is cloned at the origin, unparented and at half scale, and given the
        // caller's identity. It stays active and is added to Created like any built object.
        if (CachedModels.ContainsKey(ModelID))
        {
            Debug.Log("Runtime Instantiate Using Cached Model");
            ModelCacheDetail MC = CachedModels[ModelID];
            GameObject G =  (GameObject)Instantiate(MC.Model);
            G.transform.parent = null;
            G.transform.position = Vector3.zero;
            G.transform.rotation = Quaternion.identity;
            G.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            G.name = Name;
            G.tag = "Visualisation";
            Identity RuntimeID = G.GetComponent<Identity>();
            if (RuntimeID == null)
            {
                RuntimeID = G.AddComponent<Identity>();
            }
            RuntimeID.Name = Name;
            RuntimeID.ARDIID = AssetID;

            Created.Add(new ObjectIndex(AssetID,G));
            return G;
        }

        // With no cached model the method returns a cube carrying the identity. It adds the cube
        // to Created and starts no download.
        Debug.Log("We're going to need to download this model before we can begin!");

        GameObject DummyResult;
        DummyResult = GameObject.CreatePrimitive(PrimitiveType.Cube);

        Identity NewID = DummyResult.AddComponent<Identity>();
        NewID.Name = Name;
        NewID.Description = "Created At Runtime!";
        NewID.ARDIID = AssetID;
        
        return DummyResult;
    }
	
	void Start ()
    {
        // Empties Unity's cache of downloaded asset bundles, so bundles are fetched fresh from the
        // server.
        Caching.CleanCache();
        Bob = this;
        // Load runs only when the server reports a web address. Otherwise Update keeps polling for
        // one every frame.
        ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        if (ServerName != null)
        {
            if (ServerName != string.Empty)
            {
                Load();
            }
        }
	}

    /// <summary>
    /// Starts the build once. The configuration must come first because StartConstruction and
    /// LoadObject need the property definitions it fills.
    /// </summary>
    void Load()
    {
        // Live data is switched off while objects are built; AddRelationships enables the source
        // again at the end of the build.
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        if (DSS != null)
        {
            DSS.enabled = false;
        }

        Debug.Log("Environment Build Starting From '"+ServerName+"'");
        if (!Initialised)
        {
            Debug.Log("Construction Starting");
            // This fallback applies only when the data source component exists and the server
            // component reports that it is connected.
            if (ServerName == string.Empty)
            {
                // Try to automate this
                ARDIServer BSN = DataCore.GetCore().GetComponent<ARDIServer>();
                if (DSS != null)
                {
                    if (BSN.Connected)
                    {
                        Debug.Log("Is Connected. Using Server Name " + BSN.WebURL);
                        ServerName = BSN.WebURL;
                    }
                }
            }
            if (ServerName != string.Empty)
            {
                Initialised = true;
                Debug.Log("Loading Data From Server " + ServerName);
                // Fixes the environment ID used by every later request for this build.
                EnvironmentAsset = AroundAsset;
                StartCoroutine(RequestSystemDetail(new object[] { EnvironmentAsset }));
            }
            else
            {
                Debug.Log("Server Name Not Set!");
            }
        }
        else
        {
            Debug.Log("Already Initialised!");
        }
    }
    #region Data Requests
    /// <summary>
    /// The parameter array is ignored; the request uses EnvironmentAsset. Update starts it only
    /// after Complete, because LoadDetails needs every object already in Created.
    /// </summary>
    IEnumerator RequestDetails(object[] para)
    {
        Debug.Log("Requesting Details from http://" + ServerName+"/api/getdetails.php?id=" + EnvironmentAsset);

        WWW www = new WWW("http://" + ServerName+"/api/getdetails.php?id=" + EnvironmentAsset);
        yield return www;
        LoadDetails(www.text);
    }

    /// <summary>
    /// Expects the display mode name in para[0] and the gradient stops text in para[1], which
    /// becomes part of the image name.
    /// </summary>
    IEnumerator RequestScaleTexture(object[] para)
    {
        string ModeName = (string)para[0];
        string TextureName = (string)para[1];

        WWW www = new WWW("http://" + ServerName + "/media/display/responses/gradient_" + TextureName + ".png");
        yield return www;

        (www.texture).wrapMode = TextureWrapMode.Clamp;
        // The coroutine first waits on the request, so by the time it reaches here LoadSysConfig
        // has already assigned the new DisplayModes array it started from.
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        foreach (DisplayModeInfo DMI in DMB.DisplayModes)
        {
            if (DMI.Name == ModeName)
            {
                // Every display mode with that name receives the texture, and its material's main
                // texture is replaced directly.
                DMI.ScaleImage = www.texture;
                DMI.ScaleImage.wrapMode = TextureWrapMode.Clamp;

                // We'll need to bind this directly here in case materials were kept from the config build
                DMI.VariableMaterial.mainTexture = DMI.ScaleImage;
            }
        
        }
    }

    IEnumerator RequestEnvironmentDetails(object[] para)
    {
        // Asset ID whose environment is requested; it is stored as EnvironmentAsset once the
        // response arrives.
        int ID = (int)para[0];
        Debug.Log("Loading Environment Objects...");
        Debug.Log("http://"+ServerName+"/api/getdedetail.php?rels=no&val=yes&id=" + ID + "&q=" + System.DateTime.Now.Ticks);
        // The tick count makes each request address unique, so an earlier cached response is not
        // reused.
        WWW www = new WWW("http://" + ServerName + "/api/getdedetail.php?rels=no&val=yes&id=" + ID+"&q="+System.DateTime.Now.Ticks);
        yield return www;
        EnvironmentAsset = ID;
        Debug.Log("Environment Objects Successfully Loaded.");
        StartConstruction(www.text);
    }

    /// <summary>
    /// The parameter array is ignored. The response goes to LoadSysConfig, which then starts the
    /// environment request itself.
    /// </summary>
    IEnumerator RequestSystemDetail(object[] para)
    {
        Debug.Log("Loading System Information From http://"+ServerName+"/api/getconfiguration.php");
        WWW www = new WWW("http://" + ServerName + "/api/getconfiguration.php");
        yield return www;
        LoadSysConfig(www.text);
        Debug.Log("System Configuration Successfully Loaded.");
    }
    #endregion

    #region Object Construction
    /// <summary>
    /// Called by Update with the queue head, which Update removes after this returns. With no model
    /// it keeps the placeholder; with a cached model it clones synchronously; otherwise it starts
    /// an asynchronous download.
    /// </summary>
    void GetObjectModel(ObjectDetail OB)
    {
        // An asset without a model keeps its placeholder sphere, enlarged to scale 2. The sphere
        // is never deactivated, so it stays visible throughout the build.
        if (OB.ModelID == 0)
        {
            Identity OBIdent = OB.Temporary.AddComponent<Identity>();
            OBIdent.ARDIID = OB.ID;
            OBIdent.Name = OB.Name;
            OBIdent.Description = string.Empty;
            Created.Add(new ObjectIndex(OB.ID, OB.Temporary));
            OB.Temporary.transform.localScale = new Vector3(2f, 2f, 2f);
            FocusOnDynamic FOD = OB.Temporary.AddComponent<FocusOnDynamic>();
            FOD.Name = "Focus";
            // Clearing Loading lets Update take the next asset on the next frame.
            Loading = false;

            return;
        }

        Loading = true;
        Debug.Log("Getting Object Model " + OB.ModelID + " For Asset "+OB.ID);

        // Cached path: the clone takes the placeholder's parent and transform, and the per-asset
        // components are rebuilt by CopyProperties.
        if (CachedModels.ContainsKey(OB.ModelID))
        {
            Debug.Log("Using Cached Model");
            ModelCacheDetail MC = CachedModels[OB.ModelID];
            GameObject G = (GameObject)Instantiate(MC.Model);
            G.transform.parent = OB.Temporary.transform.parent;
            G.transform.position = OB.Temporary.transform.position;
            G.transform.rotation = OB.Temporary.transform.rotation;
            G.transform.localScale = OB.Temporary.transform.localScale;
            G.name = OB.Name;
            // Children are moved from the last index down, because reparenting removes a child
            // from the placeholder and shifts later indices; with three children the order is 2,
            // 1, 0.
            for (int x = OB.Temporary.transform.childCount - 1; x >= 0; x--)
            {
                OB.Temporary.transform.GetChild(x).transform.parent = G.transform;
            }
            Destroy(OB.Temporary);
            OB.Temporary = G;
            OB.Temporary.tag = "Visualisation";
            // Built objects stay inactive until ShowObjects activates everything in Created.
            G.SetActive(false);

            Loading = false;
            CopyProperties(G, OB);
            Created.Add(new ObjectIndex(OB.ID, G));
            return;
        }

        Debug.Log("Fetching Remote Model");
        // Loading stays true until the coroutine finishes, which holds Update off the queue
        // meanwhile.
        StartCoroutine(RequestObjectModel(new object[] { OB }));
    }

    IEnumerator RequestObjectModel(object[] para)
    {
        ObjectDetail OB = (ObjectDetail)para[0];
        // Model ID captured before the wait, used as the cache key and for the scan of other
        // queued assets.
        int IDn = OB.ModelID;
        string ID = OB.ModelID.ToString();
        XmlNode N = OB.Data;
        Loading = true;
        string url = "http://" + ServerName+"/api/getobjmodel.php?id=" + ID+"&ts="+System.DateTime.Now.Ticks;
        
        WWW www = new WWW(url);
        yield return www;


        string ContentType;
        // A missing content-type header leaves an empty string, which sends the response down the
        // asset bundle path.
        if (!www.responseHeaders.TryGetValue("CONTENT-TYPE", out ContentType))
        {
            ContentType = string.Empty;
        }
        Debug.Log("Fetched " + "http://" + ServerName + "/api/getobjmodel.php?id=" + ID + "&ts=" + System.DateTime.Now.Ticks + " - " + ContentType);

        GameObject G = null;

        // A text/plain response is read as OBJ model text; any other content type, or none when
        // the request failed, is treated as an asset bundle.
        if (ContentType.ToLower().IndexOf("text/plain") != -1)
        {
            Debug.Log("Loading Object...");
            G = LoadObject(www.text, N);
            
            // Cache Just Downloaded Model:
            try
            {
                // Dictionary.Add throws on a duplicate key, and the exception is swallowed, so the
                // model cached first for an ID is the one kept.
                CachedModels.Add(IDn, new ModelCacheDetail(G, false));
            }
            catch
            {

            }
        }
        else
        {
            Debug.Log("Loading Bundle Object");
            G = LoadBundleObject(www.assetBundle);
            // Only bundle models get CopyProperties here; LoadObject already adds the same
            // per-asset components to OBJ models.
            if (G != null)
            {
                CopyProperties(G, OB);
            }
            
            // Cache Just Downloaded Model:
            try
            {
                CachedModels.Add(IDn, new ModelCacheDetail(G, true));
            }
            catch
            {

            }
        }

        Debug.Log("Finishing Model Load");
        // A failed load falls back to a plain cube, so G is never null from here on and the asset
        // still appears.
        if (G == null)
        {
            G = GameObject.CreatePrimitive(PrimitiveType.Cube);
        }

        if (G != null)
        {
            G.transform.parent = OB.Temporary.transform.parent;
            G.transform.position = OB.Temporary.transform.position;
            G.transform.rotation = OB.Temporary.transform.rotation;
            G.transform.localScale = OB.Temporary.transform.localScale;
            G.name = OB.Name;
            G.layer = LayerNumber;
            G.tag = "Visualisation";
            Identity OBIdent = G.GetComponent<Identity>();
            if (OBIdent == null)
            {
                OBIdent = G.AddComponent<Identity>();
            }
            OBIdent.Name = OB.Name;
            OBIdent.ARDIID = OB.ID;
            OBIdent.Searchable = true;
            // Deactivated until ShowObjects, like every built object.
            G.SetActive(false);
            Created.Add(new ObjectIndex(OB.ID, G));
            
            // Same reverse-order reparenting as in GetObjectModel, so no child index is skipped as
            // children leave the placeholder.
            for (int x = OB.Temporary.transform.childCount - 1; x >= 0; x--)
            {
                Debug.LogError("Doing something here to " + OB.Temporary.name + " that could be throwing things...");
                OB.Temporary.transform.GetChild(x).transform.parent = G.transform;
            }
    
            Destroy(OB.Temporary);
            Debug.Log("Model Load Complete - " + Created.Count + " Items In Queue");
        }

        Debug.Log("Scanning For Other Objects Using Model # " + OB.ModelID);
        // Update took this entry off the queue when the request started, so the scan starts at 0.
        // Every other queued asset with the same ModelID gets a clone of the model just downloaded
        // and leaves the queue, so each model is fetched only once.
        for (int x = 0; x < ObjectsPresent.Count; x++)
        {
            // Assets with no model are skipped; they keep their placeholder when Update reaches
            // them.
            if (ObjectsPresent[x].ModelID == 0)
            {
                continue;
            }
            if (ObjectsPresent[x].ID == OB.ID)
            {
                continue;
            }
            if (OB.ModelID == ObjectsPresent[x].ModelID)
            {
                // If cloning throws for one entry, it is left in the queue, and Update later takes
                // it through GetObjectModel, normally down the cached path.
                try
                {
                    ObjectDetail OD = ObjectsPresent[x];
                    // Clones the object just built for the first asset, so the clone starts with
                    // that asset's components until CopyProperties rewrites them.
                    GameObject NOb = (GameObject)Instantiate(G);
                    NOb.transform.parent = OD.Temporary.transform.parent;
                    NOb.transform.position = OD.Temporary.transform.position;
                    NOb.transform.rotation = OD.Temporary.transform.rotation;
                    NOb.transform.localScale = OD.Temporary.transform.localScale;
                    NOb.layer = LayerNumber;
                    NOb.tag = "Visualisation";
                    NOb.name = OD.Name;

                    for (int xv = OD.Temporary.transform.childCount - 1; xv >= 0; xv--)
                    {
                        Debug.LogError("Doing something here to " + OB.Temporary.name + " that could be throwing things...");
                        OD.Temporary.transform.GetChild(xv).transform.parent = NOb.transform;
                    }

                    Destroy(OD.Temporary);

                    OD.Temporary = NOb;
                    Identity OBIdent = NOb.GetComponent<Identity>();
                    if (OBIdent == null)
                    {
                        OBIdent = NOb.AddComponent<Identity>();
                    }
                    OBIdent.Name = OD.Name;
                    OBIdent.ARDIID = OD.ID;
                    OBIdent.Searchable = true;
                    CopyProperties(NOb, OD);
                    NOb.SetActive(false);
                    // Stepping x back after the removal keeps the scan on the entry that slid into
                    // this index. With matches at 2 and 3, removing 2 moves 3 to 2, x drops to 1,
                    // and the loop's x++ checks 2 again.
                    ObjectsPresent.RemoveAt(x);
                    x--;
                    Created.Add(new ObjectIndex(OD.ID, NOb));
                }
                catch
                {

                }
            }
        }
        // Cleared only after the scan, so Update cannot take a queued asset that this request is
        // still about to clone.
        Loading = false;
    }
    

    /// <summary>
    /// Expects an asset ID in para[0]. An optional target object in para[1] sends the reply to
    /// LoadBoundDetails for that object; without it the reply goes to LoadObjectDetails.
    /// </summary>
    IEnumerator RequestObjectDetails(object[] para)
    {
        Loading = true;
        int ID = (int)para[0];

        WWW www = new WWW("http://" + ServerName+"/api/getall.php?asset=" + ID);
        yield return www;
        ItemID = ID;

        if (para.Length > 1)
        {
             GameObject G = (GameObject)para[1];
            LoadBoundDetails(G, www.text);
        }
        else
        {
            LoadObjectDetails(www.text);
        }
    }
    #endregion

    #region Data Deserialisation

    /// <summary>
    /// Parses "x,y,z", for example "1,2.5,-3" into (1, 2.5, -3). Fewer than three parts, or a part
    /// that is not a number, throws.
    /// </summary>
    Vector3 StrToVector(string S)
    {
        string[] Bits = S.Split(new char[] { ',' });
        return new Vector3(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]));
    }

	
	/// <summary>
	/// Returns the first object in Created with this asset ID, or null when none was built.
	/// </summary>
	GameObject GetObjectByARDIID(int id)
	{
		foreach (ObjectIndex i in Created)
		{
			if (i.ID == id)
			{
				return i.G;
			}
		}
		return null;
	}
	
    /// <summary>
    /// Adds animated paths and point-of-interest cameras to built objects. Each asset child names a
    /// source property ID, and its path or camera children are attached to that asset's object.
    /// </summary>
    void LoadDetails(string S)
    {
        Debug.Log("Loading Final Details...");
        XmlDocument Doc = new XmlDocument();
        Doc.XmlResolver = null;
        Doc.LoadXml(S);
        XmlNodeList Lst = Doc.GetElementsByTagName("asset");
        foreach (XmlNode Nd in Lst)
        {
            int AssetID = int.Parse(Nd.Attributes["id"].Value);
            Debug.Log("  Processing Asset " + AssetID);
            GameObject G = null;
            foreach (ObjectIndex OI in Created)
            {
                if (OI.ID == AssetID)
                {
                    G = OI.G;
                    break;
                }
            }
            // Assets never built are logged and skipped, along with all of their children.
            if (G == null)
            {
                Debug.LogError("Unable to locate asset ID " + AssetID);
                continue;
            }

            foreach (XmlNode Chld in Nd.ChildNodes)
            {
                // The source is a property ID as text, compared against property IDs converted to
                // strings.
                string Src = Chld.Attributes["source"].Value;
                Debug.Log("    Located " + Src);
                if (Src != string.Empty)
                {
                    foreach (XmlNode PathChld in Chld.ChildNodes)
                    {
                        if (PathChld.Name == "path")
                        {
                            Debug.Log("Adding Dynamic Path");
                            // The path is added first and removed again further down if no
                            // property can drive it.
                            DynamicPath DP = G.AddComponent<DynamicPath>();

                            Debug.Log("Searching Variables...");
                            SharedVariable[] SVS = G.GetComponents<SharedVariable>();

                            // Picks the variable that drives the path. The first Location or
                            // Position variable is taken when nothing is chosen yet, a variable
                            // whose name and ID match the source overrides it, and the scan stops
                            // once a name is set.
                            foreach (SharedVariable SV in SVS)
                            {
                                if ((SV.Name == "Location") || (SV.Name == "Position"))
                                {
                                    if (DP.PropertyName == string.Empty)
                                    {
                                        DP.PropertyName = SV.Name;
                                    }
                                }
                                foreach (PropertyInfo PI in PropertyList)
                                {
                                    if (PI.Name == SV.Name)
                                    {
                                        if (PI.ID.ToString() == Src)
                                        {
                                            DP.PropertyName = PI.Name;
                                        }
                                    }
                                }

                                if (DP.PropertyName != string.Empty)
                                { 
                                    break; 
                                }
                            }

                            // A binding for this asset whose property ID equals the source
                            // overrides the choice above with the bound model property.
                            foreach (BindingInstructions BIS in ToBind)
                            {
                                if (BIS.AssetID == AssetID)
                                {
                                    foreach (BindingProperty BP in BIS.BP)
                                    {
                                        if (BP.ARDIProperty.ToString() == Src)
                                        {
                                            DP.PropertyName = BP.ModelProperty;
                                            break;
                                        }
                                    }
                                }
                            }

                            // Points are read only when a driving property was found. perc is a
                            // percentage, so "25" becomes 0.25.
                            if (DP.PropertyName != string.Empty)
                            {
                                foreach (XmlNode PointNode in PathChld.ChildNodes)
                                {
                                    DynamicPath.Point Pnt = new DynamicPath.Point();
                                    if (PointNode.Attributes["type"].Value == "relative")
                                    {
                                        Pnt.Percentage = float.Parse(PointNode.Attributes["perc"].Value) / 100.0f;
                                        Pnt.Position = StrToVector(PointNode.Attributes["offset"].Value);
                                        // A relative point is offset from another asset's object;
                                        // if that asset was not built, RelativeTo is left null.
                                        Pnt.RelativeTo = GetObjectByARDIID(int.Parse(PointNode.Attributes["target"].Value));
                                        DP.Points.Add(Pnt);
                                    }
                                    else
                                    {
                                        Pnt.Percentage = float.Parse(PointNode.Attributes["perc"].Value) / 100.0f;
                                        Pnt.Position = StrToVector(PointNode.Attributes["position"].Value);
                                        DP.Points.Add(Pnt);
                                    }
                                }
                            }
                            else
                            {
                                // We don't use this path, so get rid of it.
                                Destroy(DP);
                            }

                        }
                        if (PathChld.Name == "camera")
                        {
                            Debug.Log("Found a POI camera attached to this asset!");

                            // Each camera node creates a child object of the asset, shifted by
                            // "position" and rotated by the Euler angles in "direction", and
                            // registers it as a point of interest.
                            GameObject NPOI = new GameObject();
                            NPOI.transform.parent = G.transform;
                            NPOI.transform.localPosition = Vector3.zero;
                            NPOI.transform.localRotation = Quaternion.identity;
                            NPOI.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                            string Name = PathChld.Attributes["name"].Value;
                            NPOI.name = Name;

                            MapUI MUI=Camera.main.GetComponent<MapUI>();
                            List<PointsOfInterest> New = new List<PointsOfInterest>();

                            PointsOfInterest POI = new PointsOfInterest();
                            POI.Location = new Transform[1];
                            POI.Location[0] = NPOI.transform;
                            POI.Name = Name;
                            New.Add(POI);
                            string[] Bits = PathChld.Attributes["position"].Value.Split(new char[]{','});

                            NPOI.transform.localPosition += new Vector3(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]));

                            Bits = PathChld.Attributes["direction"].Value.Split(new char[] {','});
                            NPOI.transform.localRotation *= Quaternion.Euler(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]));

                            // Existing points of interest are appended after the new one, so the
                            // newest camera comes first in MapUI.POI.
                            for (int x=0;x<MUI.POI.Length;x++)
                            {
                                New.Add(MUI.POI[x]);
                            }
                            // A missing or unreadable distance attribute leaves the default of 2.
                            float dist=2.0f;
                            try
                            {
                                dist = float.Parse(PathChld.Attributes["distance"].Value);
                            }
                            catch
                            {

                            }
                            MUI.POI=New.ToArray();
                            PointOfInterest tCam = NPOI.AddComponent<PointOfInterest>();
                            tCam.FixedView = true;
                            tCam.Distance = dist;
                        }
                    }
                }
            }
        }
        Debug.Log("Detail Load Complete!");
    }


    #region XML Data Deserialisation
    
    /// <summary>
    /// This will start the actual build of objects used in the environment, as all information is now retrieved off the 
    /// server. Each asset gets a temporary placeholder object, which is replaced once its model has been loaded.
    /// </summary>
    /// <param name="S">This is the data from the /api/getdedetail.php API.</param>
    void StartConstruction(string S)
    {
        // Logs the whole environment response before parsing it.
        Debug.Log(S);

        List<ChildObjectInfo> ChildObjects = new List<ChildObjectInfo>();

        // Start by loading the document into an XML system
        XmlDocument Doc = new XmlDocument();
        Doc.XmlResolver = null;
        Doc.LoadXml(S);
        XmlNodeList Lst = Doc.GetElementsByTagName("asset");
        foreach (XmlNode Nd in Lst)
        {
            Debug.Log("Asset Load....");
            ObjectDetail OB = new ObjectDetail();
            // The name and id attributes are required. An id that fails to parse leaves the ID at
            // 0.
            OB.Name = Nd.Attributes["name"].Value;
            OB.Data = Nd;
            int.TryParse(Nd.Attributes["id"].Value, out OB.ID);
            XmlNode MdlNode = Nd.Attributes.GetNamedItem("model");

            Debug.Log("Working On Object: " + OB.Name);
            // Each asset starts as a sphere placeholder. Later steps copy its parent and transform
            // onto the real model, so its placement carries over.
            GameObject OBMod = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            OBMod.name = OB.Name;
            OBMod.transform.parent = null;
            if (Environment == null)
            {
                Environment = new GameObject();
                Environment.transform.position = Vector3.zero;
                Environment.transform.rotation = Quaternion.identity;
                Environment.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
                Environment.name = "Dynamic Objects";
            }
            OBMod.transform.localScale = Vector3.one;
            OBMod.transform.localRotation = Quaternion.identity;
            OBMod.transform.localPosition = Vector3.zero;

            int ParentID = 0;
            try
            {
                ParentID = int.Parse(Nd.Attributes["relativeto"].Value);
            }
            catch
            {

            }

            // All placeholders share one root object, created with the first asset.
            if (ObjectBase == null)
            {
                ObjectBase = new GameObject();
                ObjectBase.transform.position = Vector3.zero;
                ObjectBase.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
                ObjectBase.transform.rotation = Quaternion.identity;
                ObjectBase.transform.name = "Dynamic Object Base";
            }
            OBMod.transform.parent = ObjectBase.transform;

            OBMod.tag = "Visualisation";
            OBMod.layer = LayerNumber;

            XmlNode NMD =Nd.Attributes.GetNamedItem("model");

            // Without a model attribute the ModelID stays 0, and the placeholder becomes the final
            // object.
            if (NMD != null)
            {
                OB.ModelID = int.Parse(Nd.Attributes.GetNamedItem("model").Value);
            }

            OB.Temporary = OBMod;
            ObjectsPresent.Add(OB);
            Placed(OBMod, Nd);

            foreach (XmlNode N2 in Nd.ChildNodes)
            {
                // Start with Binding Info
                if (N2.Name == "binding")
                {
                    // Each child of a binding node becomes one instruction, tying a sub-part of
                    // this asset to another asset ID.
                    foreach (XmlNode N3 in N2.ChildNodes)
                    {
                        BindingInstructions BI = new BindingInstructions();
                        BI.AssetID = OB.ID;
                        BI.BoundTo = int.Parse(N3.Attributes["boundto"].Value);
                            // We'll use a ARDI integer here, to make the binding more robust
                                // against renames etc.
                        BI.SubComponent = N3.Attributes["path"].Value;
                            // Transform Paths will be relative to root of the actual object, and will
                            // deserialise from a Bind Item data.

                        foreach (XmlNode BindingProp in N3.ChildNodes)
                        {
                            BindingProperty BP = new BindingProperty();
                            BP.ARDIProperty= int.Parse(BindingProp.Attributes["boundto"].Value);
                            BP.ModelProperty=BindingProp.Attributes["fromname"].Value;
                            
                            // The property list is created only when the first property child
                            // appears; an instruction with no property children keeps BP null.
                            if (BI.BP == null)
                            {
                                BI.BP = new List<BindingProperty>();
                            }
                            BI.BP.Add(BP);
                        }
                        ToBind.Add(BI);
                    }
                }
            }
        }

            // Reparents recorded child objects under the placeholder of their parent asset and
            // restores their local transform; entries with no matching queued asset are left where
            // they are.
            foreach (ChildObjectInfo CDI in ChildObjects)
            {
                ObjectDetail Ob = null;
                foreach (ObjectDetail OBI in ObjectsPresent)
                {
                    if (OBI.ID == CDI.Parent)
                    {
                        Ob = OBI;
                        break;
                    }
                }

                if (Ob != null)
                {
                    CDI.G.transform.parent = Ob.Temporary.transform;
                    CDI.G.transform.localPosition = CDI.Pos;
                    CDI.G.transform.localRotation = CDI.Rot;
                    CDI.G.transform.localScale = CDI.Scale;

                    Debug.Log("Attaching Child Object " + CDI.G.name + " to " + Ob.Temporary.name);
                }
            }
        
        // Set last, so Update starts taking the queue only after every placeholder and binding has
        // been recorded.
        InitialTotal = ObjectsPresent.Count;
        Loadable = true;
        Loading = false;
        Debug.Log("Triggering Object Loads!");
    }
    
    // This routine runs when the objects have all been created, to start the screen fade
    void StartFade()
    {
        // Focuses the view on the AroundAsset object when it was built, otherwise on everything,
        // then starts the fade and the tag request.
        GameObject AroundGob = null;

        foreach (ObjectIndex OI in Created)
        {
            if (OI.ID == AroundAsset)
            {
                AroundGob = OI.G;
                break;
               
            }
        }

        if (AroundGob != null)
        {
            Debug.Log("Applying Focus to Asset "+AroundGob.name);
            try
            {
                // A failure here is logged, and the fade still starts.
                scriptperspective.Apply("*" + AroundGob.name, "auto");
            }
            catch
            {
                Debug.Log("Failed To Set Position");
            }
        }
        else
        {
            scriptperspective.Apply("everything", "45deg");
        }

        Debug.Log("Starting Fade Timer!");
        
        // A positive FadeIn makes OnGUI fade the cover over the next second.
        FadeIn = Time.time;
        StartCoroutine(LoadTags());
    }

    void OnGUI()
    {
        // The cover is drawn while the build is incomplete and during the fade after it.
        if ((!Complete) || (FadeIn > 0))
        {
            if (FadeIn > 0)
            {
                // Elapsed fade time in seconds. Alpha is 1 minus this, so at 0.25 s the cover is
                // 75% opaque, and after 1 s FadeIn becomes -1 and the cover stops being drawn.
                float Time = UnityEngine.Time.time - FadeIn;
                if (Time > 1.0f)
                {
                    FadeIn = -1;
                }

                GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f - Time);
            }
            // The web player draws a white cover and switches the label colour to black; other
            // players draw the Black texture, if one is set, with white labels.
            if (Application.isWebPlayer)
            {
                GUI.DrawTexture(new Rect(0,0,Screen.width + 1,Screen.height+1),White);
                GUI.color = Color.black;
            }
            else if (Black != null)
            {
                GUI.DrawTexture(new Rect(0, 0, Screen.width + 1, Screen.height + 1), Black);
                GUI.color = Color.white;
            }
        }
        else
        {
            // Complete with FadeIn still 0 means the fade has not run yet; StartFade sets FadeIn,
            // so this runs once.
            if (FadeIn == 0)
            {
                StartFade();
            }
        }

        if (!Complete)
        {
            // Bound assets added after construction can grow the queue, so the total is raised to
            // keep the progress at 0 or above.
            if (ObjectsPresent.Count > InitialTotal)
            {
                InitialTotal = ObjectsPresent.Count;
            }

            if (!Initialised)
            {
                GUI.Label(new Rect(40, Screen.height -30, Screen.width - 40, 60), "Connecting...");
                return;
            }
            if (ObjectsPresent.Count == 0)
            {
                GUI.Label(new Rect(40, Screen.height - 30, Screen.width - 40, 20), "Downloading Details");
                return;
            }

            GUI.Label(new Rect(40, Screen.height - 75, Screen.width - 40, 20), "Downloading Objects ( "+ObjectsPresent.Count+" / "+InitialTotal+" )");

            // Fraction of the queue done. With 10 assets queued in total and 4 left, the bar fills
            // 0.6 of its width.
            float Perc = 1.0f - ((float)ObjectsPresent.Count / (float)InitialTotal);

            Rect PBounds = new Rect(40, Screen.height - 45, Screen.width - 80, 20);
            GUI.DrawTexture(PBounds, White);
            // The inner bar is inset by 2 pixels on each side, which leaves a white border.
            PBounds = new Rect(PBounds.x + 2, PBounds.y + 2, PBounds.width - 4, PBounds.height - 4);
            if (Black != null)
            {
                GUI.DrawTexture(PBounds, Black);
            }
            PBounds = new Rect(PBounds.x, PBounds.y, PBounds.width * Perc, PBounds.height);
            GUI.DrawTexture(PBounds, White);
        }
    }

    /// <summary>
    /// Reads the system configuration: every property definition into PropertyList, MEASUREMENT
    /// properties into display modes, and relationship types into Relationships. It then requests
    /// the environment.
    /// </summary>
    void LoadSysConfig(string S)
    {
        DisplayModeBase TUI = DataCore.GetCore().GetComponent<DisplayModeBase>();

        XmlDocument Document = new XmlDocument();
        Document.XmlResolver = null;
        // One try covers both passes. An exception stops the remaining parsing, but the
        // environment request below still goes out.
        try
        {
            Document.LoadXml(S);
            List<DisplayModeInfo> AllEntries = new List<DisplayModeInfo>();
            XmlNodeList TagList = Document.GetElementsByTagName("property");
            foreach (XmlNode Ob in TagList)
            {
                PropertyInfo PI = new PropertyInfo();
                PI.Name = Ob.Attributes["name"].Value;
                PI.TypeName = Ob.Attributes["type"].Value;
                PI.ID = int.Parse(Ob.Attributes["id"].Value);
                PropertyList.Add(PI);

                // Each MEASUREMENT property becomes a display mode, with a 0–100 floating range
                // and the zero-based scale image unless its options change them.
                if (Ob.Attributes["type"].Value == "MEASUREMENT")
                {
                    // Create a Display Mode Info containing this details

                    DisplayModeInfo Option = new DisplayModeInfo();
                    Option.Name = Ob.Attributes["name"].Value;
                    Option.Title = Ob.Attributes["name"].Value;
                    Option.ReplaceOthers = true;
                    Option.DefaultRange = new Vector2(0.0f, 100.0f);
                    Option.ScaleImage = ScaleZeroBased;
                    Option.DifferentialScaleImage = ScaleDifferential;
                    Option.Style = DisplayModeInfo.ViewStyle.plain;
                    Option.Overlay = DisplayModeInfo.OverlayMode.scale;
                    Option.RangeStyle = DisplayModeInfo.RangeType.floating;
                    // Each mode gets its own copy of the default variable material, so setting one
                    // mode's scale texture leaves the others unchanged.
                    Option.VariableMaterial = Instantiate(TUI.DefaultVariableMaterial) as Material;
                    
                    // Now process sub options of the display mode & gradient

                    foreach (XmlNode Nd in Ob.ChildNodes)
                    {
                        if (Nd.Name == "display")
                        {
                            foreach (XmlNode D in Nd.ChildNodes)
                            {
                                if (D.Name == "option")
                                {
                                    switch (D.Attributes["name"].Value)
                                    {
                                        case "fadeother":
                                            // Only the value "false" clears ReplaceOthers; any
                                            // other value leaves it true.
                                            if (D.Attributes["value"].Value == "false")
                                            {
                                                Option.ReplaceOthers = false;
                                            }
                                            break;
                                    }
                                }
                                if (D.Name == "gradient")
                                {
                                    // The gradient image is requested asynchronously and assigned
                                    // to the mode by name once it arrives.
                                    object[] Parameters = new object[2];
                                      Parameters[0] = Option.Name;
                                      Parameters[1] =D.Attributes["stops"].Value;

                                      try
                                      {
                                          StartCoroutine(RequestScaleTexture(Parameters));
                                      }
                                      catch (Exception EX)
                                      {
                                          Debug.Log(EX.Message);
                                      }
                                }
                                if (D.Name == "range")
                                {
                                    string TypeName= D.Attributes["type"].Value;
                                    // A fixed range takes its min and max from attributes;
                                    // zerobased and zerocenter change only the range style.
                                    if (TypeName == "fixed")
                                    {
                                        Option.DefaultRange = new Vector2(float.Parse((D.Attributes["min"].Value)), float.Parse((D.Attributes["max"].Value)));
                                        Option.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                                    }
                                    if (TypeName == "zerobased")
                                    {
                                        Option.RangeStyle = DisplayModeInfo.RangeType.zeroup;
                                    }
                                    if (TypeName == "zerocenter")
                                    {
                                        Option.RangeStyle = DisplayModeInfo.RangeType.zerocenter;
                                    }

                                }

                            }
                        }
                    }
                    AllEntries.Add(Option);
                }
            }

            // Sorted with DisplayModeInfo's own ordering before the array is published to the
            // display system.
            AllEntries.Sort();

            TUI.DisplayModes = AllEntries.ToArray();
            Debug.Log("Display Modes Added - Now Fetching Relationships");

            TagList = Document.GetElementsByTagName("relationship");
            foreach (XmlNode Ob in TagList)
            {
                RelationInfo RI = new RelationInfo();
                RI.ID = int.Parse(Ob.Attributes["id"].Value);
                RI.Name = Ob.Attributes["name"].Value;
                RI.UpName = Ob.Attributes["upname"].Value;
                RI.DownName = Ob.Attributes["downname"].Value;
                RI.Passes = Ob.Attributes["passes"].Value;
                RI.TypeName = Ob.Attributes["type"].Value;
                RI.Energy = false;
                try
                {
                    // The colour is "#RRGGBB" with the first character dropped, so "#FF0000"
                    // becomes red. A missing or short attribute throws and falls back to white.
                    RI.Colour = HexToRGB(Ob.Attributes["colour"].Value.Substring(1).ToUpper());
                }
                catch
                {
                    RI.Colour = Color.white;
                }

                try
                {
                    // The energy attribute counts as true whenever it is present, whatever its
                    // value.
                    XmlNode N = Ob.Attributes.GetNamedItem("energy");
                    
                    if (N!=null)
                    {
                        RI.Energy = true;
                    }
                }
                catch
                {
                    Debug.LogError("Something Here Didn't Work");
                }
                Relationships.Add(RI);
                Debug.Log("Added A Relationship Type: " + RI.Name);
            }



        }
        catch (System.Exception EX)
        {
            Debug.Log("Exception - " + EX.Message + " / " + EX.StackTrace);
        }
        // The environment request always follows, even when parsing the configuration failed.
        ConfigLoaded = true;

        object[] EnvParameters = new object[]{AroundAsset};
        StartCoroutine(RequestEnvironmentDetails(EnvParameters));
    }
    /// <summary>
    /// Maps 0–15 to one uppercase hex digit, for example 11 to "B". Values outside that range
    /// throw.
    /// </summary>
    string GetHex(int val)
    {
        string hex = "0123456789ABCDEF";
        return string.Empty + hex[val];
    }
    /// <summary>
    /// Accepts only digits and uppercase A–F; any other character, lowercase included, yields 0,
    /// which is why callers uppercase first.
    /// </summary>
    int HexToInt(char hex)
    {
        switch (hex)
        {
            case '0':
               return 0;
            case '1':   
                return 1;
            case '2':
                return 2;
            case '3':
                return 3;
            case '4':
                return 4;
            case '5':
                return 5;
            case '6':
                return 6;
            case '7':
                return 7;
            case '8':
                return 8;
            case '9':
                return 9;
            case 'A':
                return 10;
            case 'B':
                return 11;
            case 'C':
                return 12;
            case 'D':
                return 13;
            case 'E':
                return 14;
            case 'F':
                return 15;
        }
        return 0;
    }

    /// <summary>
    /// Reads "RRGGBB" into an opaque colour: "FF8000" gives r = 255/255 = 1, g = 128/255 ≈ 0.502
    /// and b = 0. An empty string means white, and fewer than six characters throws.
    /// </summary>
    Color HexToRGB(string color)
    {
        if (color == string.Empty)
        {
            color = "FFFFFF";
        }

        float red = (float)(HexToInt(color[1]) + HexToInt(color[0]) * 16)/255.0f;
        float green = (float)(HexToInt(color[3]) + HexToInt(color[2]) * 16) / 255.0f;
        float blue = (float)(HexToInt(color[5]) + HexToInt(color[4]) * 16) / 255.0f;
        Color rString = new Color();
        rString.r = red;
        rString.g = green;
        rString.b = blue;
        rString.a = 1.0f;
        return rString;
    }

    /// <summary>
    /// Sets the build layer on G and, recursively, on every descendant.
    /// </summary>
    void SetChildLayer(GameObject G)
    {
        G.layer = LayerNumber;
        for (int x = 0; x < (G.transform.childCount); x++)
        {
            SetChildLayer(G.transform.GetChild(x).gameObject);
        }
    }

    /// <summary>
    /// Instantiates the bundle's main asset, or clones CloneFrom when there is no bundle, and
    /// returns null if there is neither. Unload(false) releases the bundle but keeps the loaded
    /// assets, so the instance keeps its meshes and materials.
    /// </summary>
    GameObject LoadBundleObject(AssetBundle Bundle,GameObject CloneFrom=null)
    {
        GameObject Result = null;
        if (Bundle != null)
        {
            Bundle.LoadAllAssets();
            Result = (GameObject)Instantiate(Bundle.mainAsset);
            Bundle.Unload(false);
        }
        else
        {
            if (CloneFrom == null)
            {
                Debug.Log("Loading Bundle Object With No Bundle or Clone!");
                return null;
            }
            Result = (GameObject)Instantiate(CloneFrom);
        }

        // Every object carrying a SharedProperty is tagged, placed on the build layer and given an
        // Identity named after itself when it has none, so it can be picked on its own.
        SharedProperty[] CO = Result.GetComponentsInChildren<SharedProperty>();
        foreach (SharedProperty SP in CO)
        {
            SP.gameObject.layer = LayerNumber;
            SP.gameObject.tag = "Visualisation";
            Identity COIdent = SP.gameObject.GetComponent<Identity>();
            if (COIdent == null)
            {
                COIdent = SP.gameObject.AddComponent<Identity>();
                COIdent.Name = SP.gameObject.name;
            }
        }
        Result.layer = LayerNumber;
        SetChildLayer(Result);
        Debug.LogError("Playing With Bindable Objects Here!");
        return Result;
    }

    /// <summary>
    /// Handles the details of an asset bound to a model part. It sets the part's name and
    /// description and creates or reuses a SharedVariable per property, linking '@' or external
    /// values to the live data source.
    /// </summary>
    void LoadBoundDetails(GameObject G,string S)
    {
        Debug.Log("Loading Bound Details for " + G.name);
        XmlDocument XD = new XmlDocument();
        XD.XmlResolver = null;
        try
        {
            XD.LoadXml(S);

            // The first name and description elements are required; without them the outer catch
            // skips all property handling.
            string Name = XD.GetElementsByTagName("name")[0].InnerText;
            string Description = XD.GetElementsByTagName("description")[0].InnerText;
            Identity OBIdent = G.GetComponent<Identity>();
            if (OBIdent != null)
            {
                OBIdent.Name = Name;
                OBIdent.Description = Description;
            }
            DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
            AssetBindingDetail ABD = G.GetComponent<AssetBindingDetail>();

            SharedProperty[] SVS = G.GetComponents<SharedProperty>();

            XmlNodeList Lst = XD.GetElementsByTagName("properties")[0].ChildNodes;
            foreach (XmlNode N2 in Lst)
            {
                SharedVariable FoundVariable =null;
                try
                {
                    string PropertyType = N2.Attributes["type"].Value;
                    int PropertyID = int.Parse(N2.Attributes["id"].Value);
                    string PropertyName = N2.Attributes["name"].Value;

                    // This is a bindable property. Check if we have an existing property bound, and if so refresh it.
                    bool Bindable = false;

                    // With binding details, a property whose ID is bound reuses the model's
                    // SharedProperty named by FromName, so the model's own variable is refreshed
                    // in place.
                    if (ABD != null)
                    {
                        foreach (AssetBindingDetail.PropertyBinding PB in ABD.PropBindings)
                        {
                            if (PB.ARDIPropID == PropertyID)
                            {
                                Bindable = true;
                                foreach (SharedProperty SV in SVS)
                                {
                                    if (SV.Name == PB.FromName)
                                    {
                                        Debug.Log("Reusing existing property " + PB.FromName + " as " + PB.ToName);
                                        FoundVariable = (SharedVariable)SV;
                                    }
                                }
                                if (FoundVariable == null)
                                {
                                    // This continue moves on to the next property binding; it does
                                    // not skip the current XML property.
                                    continue;
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("Object Does Not Have Binding Details.");
                    }

                    // If we don't already have an existing property, or this isn't a bindable property, create a new one.
                    if (FoundVariable == null)
                    {
                        Debug.Log("Unable to find bound property - creating a new one!");
                        // Unbound properties, or bound ones with no matching variable, get a new
                        // SharedVariable named after the server property.
                        FoundVariable = G.AddComponent<SharedVariable>();
                        FoundVariable.Name = PropertyName;
                    }

                    string Val = string.Empty;

                    if (PropertyType == "MEASUREMENT")
                    {
                        foreach (XmlNode SD in N2.ChildNodes)
                        {
                            if (SD.Name == "units")
                            {
                                // Units become a suffix on the format, so "kW" gives "{0}kW".
                                FoundVariable.Format = "{0}" + SD.InnerText;
                            }
                            if (SD.Name == "measurement")
                            {
                                // A value starting with '@' is a live source, "@a:b:c:v": the
                                // first three parts become the data key without the '@', and the
                                // fourth is the initial value. Fewer than four parts throws and is
                                // caught per property. A plain value names its live source in
                                // "external", as the floor-plan builder reads it.
                                if (SD.InnerText[0] == '@')
                                {
                                    string[] BIT = SD.InnerText.Split(new char[] { ':' });
                                    string BT = BIT[0].Substring(1) + ":" + BIT[1] + ":" + BIT[2];
                                    // For "@7:3:x:12.5" the data key is "7:3:x" and the starting
                                    // value is "12.5".
                                    FoundVariable.Set(BIT[3], true);
                                    DSS.AddData(FoundVariable,BT, true);
                                }
                                else
                                {
                                    FoundVariable.Set(SD.InnerText, true);
                                    XmlNode Ext = SD.Attributes.GetNamedItem("external");
                                    if (Ext != null)
                                    {
                                        DSS.AddData(FoundVariable, Ext.Value, true);
                                    }
                                }
                            }
                            // Both the short and long element names are accepted for the range
                            // limits.
                            if ((SD.Name == "min") || (SD.Name == "minimum"))
                            {
                                FoundVariable.Minimum = float.Parse(SD.InnerText);
                            }
                            if ((SD.Name == "max") || (SD.Name == "maximum"))
                            {
                                FoundVariable.Maximum = float.Parse(SD.InnerText);
                            }
                        }
                    }
                    
                    if (PropertyType == "STATUS")
                    {
                        // Default labels for a two-state value: 0 shows Off and 1 shows On.
                        string LabelString = "|0=Off|1=On";
                        // Set before the state joins the live source, which eases only values without a label format.
                        FoundVariable.Format = LabelString;
                        
                        string On = string.Empty;
                        string Off = string.Empty;
                        foreach (XmlNode SD in N2.ChildNodes)
                        {
                            if (SD.Name == "on")
                            {
                                On = SD.InnerText;
                            }
                            if (SD.Name == "off")
                            {
                                Off = SD.InnerText;
                            }
                            if (SD.Name == "state")
                            {
                                if (SD.InnerText[0] == '@')
                                {
                                    string[] BIT = SD.InnerText.Split(new char[] { ':' });
                                    string BT = BIT[0].Substring(1) + ":" + BIT[1] + ":" + BIT[2];
                                    FoundVariable.Set(BIT[3],true);
                                    DSS.AddData(FoundVariable, BT,true);
                                }
                                else
                                {
                                    FoundVariable.Set(SD.InnerText, true);
                                    XmlNode Ext = SD.Attributes.GetNamedItem("external");
                                    if (Ext != null)
                                    {
                                        DSS.AddData(FoundVariable, Ext.Value, true);
                                    }
                                }
                            }
                        }
                        // Custom labels are used only when both on and off texts are given; Off
                        // "Closed" with On "Open" gives "|0=Closed|1=Open".
                        if ((On != string.Empty) && (Off != string.Empty))
                        {
                            LabelString = "|0=" + Off + "|1=" + On;
                        }

                        FoundVariable.Format = LabelString;
                        FoundVariable.Minimum = 0f;
                        // Status values get a 0 to 0 range.
                        FoundVariable.Maximum = 0f;
                    }
                }
                catch (Exception EX)
                {
                    Debug.Log("EXCEPTION - " + EX.Message);
                }
            }
        }
        catch
        {

        }

        // A call made while assets are queued removes the queue head, and an empty queue marks the
        // build complete; bindings ask for their details once the queue is empty.
        if (ObjectsPresent.Count > 0)
        {
            ObjectsPresent.RemoveAt(0);
        }
        if (ObjectsPresent.Count == 0)
        {
            Complete = true;
            Loadable = false;
        }
        // Cleared here because RequestObjectDetails set Loading when the request started.
        Loading = false;
    }


    /// <summary>
    /// Walks Route one child name per level from Base, for example "Body/Valve" finds a child Body
    /// and then its child Valve. It returns the first object found that way, or null.
    /// </summary>
    GameObject FollowPath(GameObject Base, int Depth, ref string[] Route)
    {
        for (int x = 0; x < Base.transform.childCount; x++)
        {
            if (Base.transform.GetChild(x).name == Route[Depth])
            {
                Depth += 1;
                if (Depth >= Route.Length)
                {
                    return Base.transform.GetChild(x).gameObject;
                }
                else
                {
                    GameObject Res = FollowPath(Base.transform.GetChild(x).gameObject, Depth, ref Route);
                    if (Res != null)
                    {
                        return Res;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Reads identity nodes from a model's XML. Each one marks a sub-part as a separate asset with
    /// property bindings, and queues that part for its details.
    /// </summary>
    void LoadObjectBindings(GameObject G,XmlNode N)
    {
        Debug.Log("Loading Bindings & Connecting to ARDI");
        foreach (XmlNode N2 in N.ChildNodes)
        {
            if (N2.Name == "identity")
            {
                string[] Route = N2.Attributes["path"].Value.Split(new char[] { '/' });
                GameObject Target = FollowPath(G, 0, ref Route);
                if (Target == null)
                {
                    Debug.Log("Unable To Find Bound Object "+N2.Attributes["path"].Value);
                    // A path that cannot be found stops processing of this and all later identity
                    // nodes.
                    break;
                }
                Debug.Log("Found Bound Object!");


                string TestD = N2.Attributes["boundto"].Value;
                int BindID = 0;
                int.TryParse(TestD, out BindID);
                // A boundto of 0, or text that does not parse, skips the node.
                if (BindID == 0)
                {
                    continue;
                }

                string FromName = N2.Attributes["fromname"].Value;
                string ToName = N2.Attributes["toname"].Value;
                int BoundObject = BindID;

                // The binding record maps model variable names to server property IDs;
                // LoadBoundDetails uses it later to reuse those variables.
                AssetBindingDetail ABD = Target.AddComponent<AssetBindingDetail>();
                ABD.NewIdentity = ToName;
                SharedProperty[] SVS = Target.GetComponents<SharedProperty>();

                foreach (XmlNode N3 in N2.ChildNodes)
                {
                    if (N3.Name=="property")
                    {
                        TestD = N3.Attributes["boundto"].Value;
                        BindID = 0;
                        int.TryParse(TestD, out BindID);
                        if (BindID == 0)
                        {
                            continue;
                        }

                        int BoundVar = BindID;
                        string VarFromName = N3.Attributes["fromname"].Value;
                        string VarToName = N3.Attributes["toname"].Value;
                        AssetBindingDetail.PropertyBinding PB = new AssetBindingDetail.PropertyBinding();
                        PB.FromName = VarFromName;
                        PB.ToName=VarToName;
                        PB.ARDIPropID = BoundVar;
                        ABD.PropBindings.Add(PB);
                    }
                }

                // Queued as a bound entry whose placeholder is the existing part, so the queue
                // also counts these parts.
                ObjectDetail OB = new ObjectDetail();
                OB.Style = ObjectDetail.ObjectStyle.bound;
                OB.ID = BoundObject;
                OB.Temporary = Target;
                OB.Name = FromName;
                ObjectsPresent.Add(OB);
           }
        }
    }

    
    /// <summary>
    /// Builds an object from OBJ text through CreateModel, or clones CloneFrom when the text is
    /// empty. It then adds the interaction components, records its skin and colour, and creates a
    /// SharedVariable for each MEASUREMENT value in the asset XML.
    /// </summary>
    GameObject LoadObject(string S,XmlNode Data,GameObject CloneFrom=null)
    {
        GameObject Result = null;
        if (S != string.Empty)
        {
            Result = CreateModel(S);
        }
        else
        {
            Result = (GameObject)Instantiate(CloneFrom);
            Debug.Log("Cloning!");
        }
        // The result must have a Renderer, because the shared Asset material is assigned at once.
        Result.GetComponent<Renderer>().material = Asset;
        string Colour = Data.Attributes["colour"].Value;

        Result.AddComponent<BoxCollider>();

        FocusOnDynamic nFO=Result.AddComponent<FocusOnDynamic>();
          nFO.Name = "Focus";
        ShowDashboard isD=Result.AddComponent<ShowDashboard>();
        isD.ItemID = Data.Attributes["id"].Value;
        isD.Name = "Show Dashboard";

        Debug.Log("Loading Object " + Data.Attributes["name"].Value + " from OBJ Model File...");
        // Load Textures

                TextureDetail Text = new TextureDetail();
                // The asset colour, with a leading '#' removed and uppercased for HexToRGB, is
                // stored for LoadTextures to apply with the skin.
                Text.Colour = HexToRGB(Colour.TrimStart('#').ToUpper());
                Text.Ob = Result;

        // The skin attribute is required. Objects are grouped by skin ID, so each skin is
        // downloaded once for all of its objects.
        int SkinID = int.Parse(Data.Attributes["skin"].Value);
        if (TextureList.ContainsKey(SkinID))
        {
            TextureList[SkinID].Add(Text);
        }
        else
        {
            TextureList.Add(SkinID, new List<TextureDetail>());
            TextureList[SkinID].Add(Text);
        }



        // Add any shared values
        foreach (XmlNode LV in Data.ChildNodes)
        {
            if (LV.Name == "value")
            {
                int PID = int.Parse(LV.Attributes["id"].Value);
                // Only values whose property ID is defined in the configuration are used, and only
                // MEASUREMENT ones become variables.
                foreach (PropertyInfo PI in PropertyList)
                {
                    if (PI.ID == PID)
                    {
                        if (PI.TypeName=="MEASUREMENT")
                        {
                            SharedVariable SV = Result.AddComponent<SharedVariable>();
                            SV.Name = PI.Name;
                            string Measurement = LV.Attributes["measurement"].Value;

                            

                            if (Measurement.Length > 0)
                            {
                                if (Measurement[0] == '@')
                                {
                                    SV.Value = "0";

                                    if (DSS == null)
                                    {
                                        DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                    }
                                    // In Interactive mode the data key is asset ID, value ID and
                                    // the first '@' part; asset 12, value 5 and "@src" give
                                    // "12:5:src". A fourth part sets the starting value.
                                    if (Mode == BuildMode.Interactive)
                                    {
                                        string[] Bits = Measurement.Split(new char[] { ':' });
                                        DSS.AddData(SV, Data.Attributes["id"].Value + ":" + LV.Attributes["id"].Value + ":" + Bits[0].Substring(1), true);
                                        if (Bits.Length > 3)
                                        {
                                            SV.Value = Bits[3];
                                        }
                                    }
                                }
                                else
                                {
                                    SV.Value = Measurement;
                                }
                            }
                            SV.Minimum = float.Parse(LV.Attributes["min"].Value);
                            SV.Maximum = float.Parse(LV.Attributes["max"].Value);
                            // Builds a fixed-point format, so places "2" with units "kW" gives
                            // "{0:f2}kW".
                            SV.Format = "{0:f" + LV.Attributes["places"].Value + "}" + LV.Attributes["units"].Value;
                        }
                        // The property search stops at the first matching ID, whatever its type.
                        break;
                    }
                }
            }
        }

        return Result;
    }
    
    /// <summary>
    /// Parses a single asset's details. It records the model's skin and colour for texturing, keeps
    /// the parsed document in LoadingDoc, and logs whether a model was named.
    /// </summary>
    void LoadObjectDetails(string S)
    {
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            try
            {
                Debug.Log("Loading Details...");
                Doc.LoadXml(S);
                string Location = string.Empty;
                string Model = string.Empty;
              LoadingDoc = Doc;
                XmlNodeList Style = Doc.GetElementsByTagName("id");
                string OBID = Style[0].InnerText;

                // Get Model From Properties
                Style = Doc.GetElementsByTagName("properties");
                // Only children typed MODEL are read, for their modelid, skinid and colour.
                foreach (XmlNode Ch in Style[0].ChildNodes)
                {
                    XmlNode A=Ch.Attributes.GetNamedItem("type");
                    if (A != null)
                    {
                        if (A.Value == "MODEL")
                        {
                            int SkinID = 0;

                            TextureDetail TD = new TextureDetail();

                            foreach (XmlNode Chld in Ch)
                            {
                                if (Chld.Name=="modelid")
                                {
                                    Model = Chld.InnerText;

                                    Debug.Log("Got A Model ID!");
                                }

                                if (Chld.Name=="skinid")
                                {
                                    try
                                    {
                                        SkinID= int.Parse(Chld.InnerText);
                                    }
                                    catch
                                    {

                                    }
                                }

                                if (Chld.Name == "colour")
                                {
                                    try
                                    {
                                        // The colour is "#RRGGBB", so the first character is
                                        // dropped; a bad value leaves the default colour.
                                        TD.Colour = HexToRGB(Chld.InnerText.Substring(1).ToUpper());
                                    }
                                    catch
                                    {

                                    }
                                }
                            }

                            // Skin 0 is not recorded.
                            if (SkinID != 0)
                            {
                                if (TextureList.ContainsKey(SkinID))
                                {
                                    TextureList[SkinID].Add(TD);
                                }
                                else
                                {
                                    TextureList.Add(SkinID, new List<TextureDetail>());
                                    TextureList[SkinID].Add(TD);
                                }
                            }
                        }
                    }
                }

                if ((Model != string.Empty) && (Location != string.Empty))
                {
                    Debug.Log("Loading Object Model # " + Model + " For Object " + OBID);
                }
                else
                {
                    Debug.Log("Object " + OBID + " Has No Model or Location Info");
                }

                return;

            }
            catch (System.Exception Err)
            {
                Debug.LogError("Object Load Failed:" + Err.Message);
                return;
            }

    }
#endregion
    #endregion

/// <summary>
/// Binds a sub-part of a built asset to another asset. Known asset details are applied directly;
/// otherwise the part gets its own Identity and its details are requested from the server.
/// </summary>
void ApplyBinding(BindingInstructions BI)
{
    GameObject ToChange=null;
    foreach (ObjectIndex i in Created)
    {
        if (i.ID == BI.AssetID)
        {
            ToChange = i.G;
            break;
        }
    }
    
    // Assets that were never built are skipped without logging.
    if (ToChange == null)
    {
        return;
    }
    // SubComponent is a slash-separated path of child names from the asset's root object.
    string[] Route = BI.SubComponent.Split(new char[] { '/' });
    GameObject Target = FollowPath(ToChange, 0, ref Route);
    if (Target == null)
    {
        Debug.Log("Unable To Find Bound Object " + BI.SubComponent + " On Asset " + BI.AssetID + " / " + ToChange.name);
        return;
    }

    BindingAssetDetail BAD = null;
    foreach (BindingAssetDetail ASD in Assets)
    {
        if (ASD.ID == BI.BoundTo)
        {
            BAD = ASD;
            break;
        }
    }
    if (BAD==null)
    {
        // The bound asset's details come from the server: the part becomes an object of its own,
        // which a click picks, and takes the bound asset's name and values.
        if (Target.GetComponent<Identity>() == null)
        {
            Target.AddComponent<Identity>().ARDIID = BI.BoundTo;
            Target.AddComponent<BoxCollider>();
        }
        StartCoroutine(RequestObjectDetails(new object[] { BI.BoundTo, Target }));
        return;
    }
    // A part bound to known details takes their name and is kept out of search.
    Identity TI=Target.GetComponent<Identity>();
    if (TI != null)
    {
        TI.Name = BAD.Name;
        TI.Searchable = false;
    }
        SharedVariable[] SVS = Target.GetComponents<SharedVariable>();
    
        // For each binding, the part's variable with the model property name takes the asset
        // property's format and range; '@' values also register with the data source.
        foreach (BindingProperty BP in BI.BP)
        {
            foreach (SharedVariable ChildVar in SVS)
            {
                if (ChildVar.Name == BP.ModelProperty)
                {
                    foreach (BindingAssetProperty BAP in BAD.Properties)
                    {
                        if (BAP.ID == BP.ARDIProperty)
                        {
                            if (BAP.Value[0] == '@')
                            {
                                // The data key is the asset ID, the property ID and the value
                                // without its '@'.
                                DSS.AddData(ChildVar, BAD.ID + ":" + BAP.ID + ":" + BAP.Value.Substring(1), true);
                            }
                            ChildVar.Format = BAP.Format;
                            ChildVar.Minimum = BAP.Range.x;
                            ChildVar.Maximum = BAP.Range.y;
                        }
                    }
                }
            }
        }


}

    /// <summary>
    /// Runs once and is guarded by ObjectsShown. It activates all built objects, refreshes the
    /// interaction list, applies bindings and refreshes search.
    /// </summary>
    void ShowObjects()
    {
        if (!ObjectsShown)
        {
            ObjectsShown = true;
            
            // Fetched before the bindings, because ApplyBinding registers live values through this
            // field.
            DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
            
            foreach (ObjectIndex O in Created)
            {
                O.G.SetActive(true);
            }

            Debug.Log("Refreshing Interaction System Properties & Binding");
            InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
            if (IS != null)
            {
                IS.UpdateList();
            }
            string S = string.Empty;
            foreach (ObjectIndex OI in Created)
            {
                S += ", " + OI.ID + "=" + OI.G.name; 
            }

            // Bindings run after activation, since a binding may fetch details and must find its
            // part in the built objects.
            foreach (BindingInstructions BIS in ToBind)
            {
               ApplyBinding(BIS);
            }
            SearchIndex.Refresh();
        }
    }

    /// <summary>
    /// Polls for a server name until one appears and starts the build, then advances the build
    /// queue one asset at a time and starts the follow-up requests once the build is complete.
    /// </summary>
    void Update()
    {
        if (string.IsNullOrEmpty(ServerName))
        {
            // Try to automate this
            ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        }

        if (!string.IsNullOrEmpty(ServerName))
        {
            if (!Initialised)
            {
                Load();
            }
        }

        if (Loadable)
        {
            // Completion requires an empty queue and no asset in flight.
            if ((!Loading) && (ObjectsPresent.Count == 0))
            {
                Loadable = false;
                Complete = true;
                Debug.Log("Load Complete!");
                ShowObjects();
            }
            else if (!Loading)
            {
                // Set before the call so that the synchronous branches of GetObjectModel can clear
                // it again; an asynchronous download leaves it set.
                Loading = true;

                // An entry without a placeholder is dropped without building anything.
                if (ObjectsPresent[0].Temporary!=null)
                {

                    Debug.Log("Not Loading - Loading Set!");
                    GetObjectModel(ObjectsPresent[0]);
                }
                else
                {
                    Loading = false;
                }
                // The head is removed after GetObjectModel returns, which is why
                // RequestObjectModel's later scan no longer sees it.
                ObjectsPresent.RemoveAt(0);
            }
        }

        // Runs once after completion. It requests path details and relationships, and ShowObjects
        // does nothing if it has already run.
        if ((Complete) && (!RelationshipsAdded))
        {
            StartCoroutine(RequestDetails(null));
            RelationshipsAdded = true;
            LoadRelationships();
            ShowObjects();
        }
	}

    /// <summary>
    /// Publishes relationship types to RelationshipDetails and links built objects with RelatedTo
    /// components. It then reloads search and display modes, enables live data, and starts
    /// textures, the auto script and alerts.
    /// </summary>
    void AddRelationships()
    {
        RelationshipsAdded = true;
        RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();

        RelDetail[] Relas=new RelDetail[Relationships.Count];
        int cnts=0;
        foreach(RelationInfo RX in Relationships)
        {
            RelDetail RC=new RelDetail();
            RC.Name=RX.Name;
            RC.Forwards=RX.DownName;
            RC.ForwardsString=RX.DownName;
            RC.Backwards=RX.UpName;
            RC.BackwardsString=RX.UpName;
            RC.Colour=RX.Colour;
            RC.ID=RX.ID;
            // Maps comma-separated property IDs to names, keeping positions: "12,,15" gives a
            // three-entry array with the names of 12 and 15 in slots 0 and 2 and slot 1 left null.
            // An entry that does not parse stops the mapping for that type.
            if (RX.Passes != string.Empty)
            {
                try
                {
                    string[] Bits = RX.Passes.Split(new char[] { ',' });
                    string[] Xr = new string[Bits.Length];

                    int xs = -1;
                    foreach (string Bf in Bits)
                    {
                        xs++;
                        if (Bf != string.Empty)
                        {
                            string Rl = string.Empty;
                            int Rli = int.Parse(Bf);

                            foreach (PropertyInfo PX in PropertyList)
                            {
                                if (PX.ID == Rli)
                                {
                                    Rl = PX.Name;
                                    break;
                                }
                            }

                            if (Rl != string.Empty)
                            {
                                Xr[xs] = Rl;
                            }

                            RC.FlowVariables = Xr;
                        }
                    }
                }
                catch
                {

                }
            }
            // Any type not named "physical" is drawn thin.
            if (RX.TypeName != "physical")
            {
                RC.Thin = true;
            }
            Relas[cnts]=RC;
            cnts++;
        }

        RD.Relationships = Relas;
        Debug.Log("There are " + Relations.Count + " Relationships To Be Added Across "+Created.Count+" Objects");
        foreach (RelInfo Ri in Relations)
        {
            GameObject GLeft = null; // Forwards
            GameObject GRight = null; // Backwards

            // Both endpoints are looked up in one pass, which ends early once both have been
            // found.
            foreach (ObjectIndex OI in Created)
            {
                if (OI.ID == Ri.from)
                {
                    GLeft = OI.G;
                }
                if (OI.ID == Ri.to)
                {
                    GRight = OI.G;
                }
                if ((GLeft != null) && (GRight != null))
                {
                    break;
                }
            }

            RelationInfo TheType=null;
            foreach (RelationInfo RI in Relationships)
            {
                if (RI.ID == Ri.type)
                {
                    TheType = RI;
                    break;
                }
            }

            // Links of an unknown relationship type are skipped entirely.
            if (TheType == null)
            {
                continue;
            }

            if ((GLeft != null) && (GRight != null))
            {
                // Each side points at the other; the from side is marked Forwards = false and the
                // to side Forwards = true.
                RelatedTo Rl = GLeft.AddComponent<RelatedTo>();
                  Rl.Target = GRight;
                  Rl.Relationship = TheType.Name;
                  Rl.Forwards = false;

                 Rl = GRight.AddComponent<RelatedTo>();
                  Rl.Target = GLeft;
                  Rl.Relationship = TheType.Name;
                  Rl.Forwards = true;


                GameObject Anchor = null; // Left
                GameObject Target = null; // Right
     
                // This fetches the relationship name, if applicable.

                string[] Bits = TheType.Name.ToUpper().Split(new char[] { ' ' });

                Anchor = GetAnchor(GRight, true, TheType.Name); // Left
                Target = GetAnchor(GLeft, false, TheType.Name); // Right
            }
            else
            {
                // we still need to keep this overall relationship!
                Debug.Log("Coundn't Find GameObjects For A Relationship Between " + Ri.from + " and " + Ri.to);
            }
        }

        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (IS != null)
        {
            IS.UpdateList();
        }

        SearchIndex SIS = DataCore.GetCore().GetComponent<SearchIndex>();
        if (SIS != null)
        {
            SIS.Reload();
        }

        // Lays out by the first relationship that is not Location and has a non-white colour,
        // falling back to Location.
        string Rel = "Location";
        foreach (RelDetail R in RD.Relationships)
        {
            if (R.Name == "Location")
            {
                continue;
            }
            if (R.Colour != Color.white)
            {
                Rel = R.Name;
                break;
            }
        }
            Layout(Rel);

        DisplayModeBase DMBE = DataCore.GetCore().GetComponent<DisplayModeBase>();
        if (DMBE != null)
        {
            DMBE.ReloadObjectList();
        }

        // Live data starts only here, after the build and all bindings are in place.
        if (DSS != null)
        {
            Debug.Log("Enabling Dynamic Server Data");
            DSS.enabled = true;
        }
        if (DMBE != null)
        {
            DMBE.ProcessSubModes();
        }
        PropertyFlowManager PFM = DataCore.GetCore().GetComponent<PropertyFlowManager>();
        if (PFM != null)
        {
            PFM.Apply();
        }

        TextureLoading = true;
        // Starts the skin downloads for every object recorded in TextureList during the build.
        LoadTextures();

        Finishing();
        IsLoading = false;

        if (AutoScript != null)
        {
            if (AutoScript != string.Empty)
            {
                DisplayUI DUI = Camera.main.GetComponent<DisplayUI>();
                DUI.RunWebScript(AutoScript);
            }
        }
        // Alerts are loaded only in Interactive mode.
        if (Mode == BuildMode.Interactive)
        {
            StartCoroutine(LoadAlerts());
        }
    }

    /// <summary>
    /// Fetches the environment's alerts. Each alert on a built asset adds a trigger property
    /// holding the alert state and an alarm response watching it.
    /// </summary>
    IEnumerator LoadAlerts()
    {
        Debug.LogWarning("Querying... http://" + ServerName + "/api/getenvalerts.php?id=" + EnvironmentAsset);

        WWW www = new WWW("http://" + ServerName + "/api/getenvalerts.php?id=" + EnvironmentAsset);
        yield return www;
        bool Any = false;
        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        if (RPC == null)
        {
            RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Failed To Get Alert Data");
        }
        else
        {
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            Doc.LoadXml(www.text);
            XmlNodeList Lst = Doc.GetElementsByTagName("alert");
            foreach (XmlNode Nd in Lst)
            {
                int AssetID = int.Parse(Nd.Attributes["asset"].Value);
                GameObject G = null;
                foreach (ObjectIndex OI in Created)
                {
                    if (OI.ID == AssetID)
                    {
                        G = OI.G;
                        break;
                    }
                }
                if (G != null)
                {
                    // This Object Is Sending an Alert!
                    SharedProperty SV = G.AddComponent<SharedProperty>();
                    // An alert "HighTemp" on object "Pump 1" creates property "HighTemp_Trigger",
                    // and the response watches "Pump 1.HighTemp_Trigger".
                    SV.Name = Nd.Attributes["name"].Value + "_Trigger";
                    SV.Value = Nd.Attributes["state"].Value;

                    // Create an alarm response property, bound to the alarm trigger property
                    DigitalAlarmResponse DAR = G.AddComponent<DigitalAlarmResponse>();
                    DAR.Property = G.name + "." + SV.Name;
                    DAR.AlarmName = Nd.Attributes["name"].Value;
                    DAR.AlarmShader = DefaultAlarmShader;
                    DAR.AlarmAnimation = DefaultAlarmAnimation;
                    // The alarm response is set to trigger on the value 1.
                    DAR.AlarmIf = 1;
                    Any = true;
                }
            }
        }

        // Go back and include alarmable objects in the Interaction system itself
        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (IS != null)
        {
            IS.UpdateList();
        }
    }
    /// <summary>
    /// Expects a skin ID in para[0] and that skin's objects in para[1]; on success the image
    /// becomes each object's _Diffuse texture.
    /// </summary>
    System.Collections.IEnumerator RequestSkinDiffuse(object[] para)
    {
        int ID = (int)para[0];
        List<TextureDetail> G = (List<TextureDetail>)para[1];
        Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");

        WWW www = new WWW("http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {

            // Apply This Diffuse To whoever Requested it
            foreach (TextureDetail D in G)
            {
                // Renderer.material gives each object its own material instance, so setting the
                // texture leaves the shared material unchanged.
                D.Ob.GetComponent<Renderer>().material.SetTexture("_Diffuse", www.texture);
            }
        }
    }

    /// <summary>
    /// Same as the diffuse request, but the image goes to each object's _Specular texture.
    /// </summary>
    System.Collections.IEnumerator RequestSkinSurface(object[] para)
    {
        int ID = (int)para[0];
        List<TextureDetail> G = (List<TextureDetail>)para[1];

        Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");
        WWW www = new WWW("http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {

            // Apply This Surface To whoever Requested it
            foreach (TextureDetail D in G)
            {
                D.Ob.GetComponent<Renderer>().material.SetTexture("_Specular", www.texture);
            }
        }
    }

    /// <summary>
    /// For each skin group it sets each object's colour and requests the diffuse and surface
    /// images. Skin 0 is skipped.
    /// </summary>
    void LoadTextures()
    {
        Debug.Log("Loading Textures for Objects");
        foreach (KeyValuePair<int, List<TextureDetail>> KVP in TextureList)
        {
            if (KVP.Key == 0)
            {
                continue;
            }
            // In Editing mode, skin -1 objects get the invisible editor material; their colour and
            // texture requests still follow.
            if (KVP.Key == -1)
            {
                foreach (TextureDetail D in KVP.Value)
                {
                    if (Mode == BuildMode.Editing)
                    {
                        D.Ob.GetComponent<Renderer>().material = EditorInvisibleMaterial;
                    }
                }
            }
            // An exception in one group, such as an object without a Renderer, skips that group's
            // remaining work and is logged.
            try
            {
                foreach (TextureDetail D in KVP.Value)
                {
                    D.Ob.GetComponent<Renderer>().material.SetColor("_Colour", D.Colour);
                }

                object[] Para = new object[2];
                Para[0] = KVP.Key;
                Para[1] = KVP.Value;
                StartCoroutine(RequestSkinDiffuse(Para));

                Para = new object[2];
                Para[0] = KVP.Key;
                Para[1] = KVP.Value;
                StartCoroutine(RequestSkinSurface(Para));
            }
            catch
            {
                Debug.Log("Unable To Load Texture for Item");
            }
        }
    }

    // This takes the anchor object and relationship type to find the proper anchor point,
    // falling back to another suitable child object, or the root object if there is none.
    GameObject GetAnchor(GameObject To, bool Forwards, string Relationship)
    {
        // Only the first word of the relationship type is matched: "Water Supply" gives "WATER".
        string UseRel = Relationship.ToUpper().Split(new char[] { ' ' })[0]; // get relationship string

        GameObject LocalAnchor = To;

        for (int x = 0; x < To.transform.childCount; x++)
        {
            string SubName = To.transform.GetChild(x).name.ToUpper();
            string[] Parts = SubName.Split(new char[] { ' ' });



            // Direction from the child's name words: inlet words give 1 and outlet words give -1,
            // and if a name holds both kinds the last one wins.
            int Dir = 0;

            foreach (string p in Parts)
            {
                switch (p)
                {
                    case "IN":
                    case "INLET":
                    case "ENTRY":
                    case "SOURCE":
                    case "SUPPLY":
                    case "INPUT":
                        Dir = 1;
                        break;
                    case "OUT":
                    case "OUTLET":
                    case "EXIT":
                    case "OUTPUT":
                    case "REGULATED":
                        Dir = -1;
                        break;
                }
            }

            // A child whose name contains the relationship word and whose direction suits the call
            // is returned at once. With children "Water In" and "Water Out", Forwards returns
            // "Water In" and backwards returns "Water Out".
            if (SubName.IndexOf(UseRel) != -1)
            {
                if (((Forwards) && (Dir != -1)) || ((!Forwards) && (Dir != 1)))
                {
                    return To.transform.GetChild(x).gameObject;
                }
            }
            // Otherwise the last child with a suitable direction becomes the fallback; with no
            // such child, the object itself is returned.
            if (((Forwards) && (Dir != -1)) || ((!Forwards) && (Dir != 1)))
            {
                LocalAnchor = To.transform.GetChild(x).gameObject;
            }
        }

        return LocalAnchor;
    }

    /// <summary>
    /// Starts the relationship request; AddRelationships runs when that request completes.
    /// </summary>
    void LoadRelationships()
    {
        Debug.Log("Loading All Relationships...");
        StartCoroutine(FetchRelationships());
    }
    /// <summary>
    /// Reads each asset's relationships, chain links and isolation points, then calls
    /// AddRelationships. On a request error the parsing is skipped, but AddRelationships still
    /// runs.
    /// </summary>
    IEnumerator FetchRelationships()
    {
        Debug.Log("Querying... http://" + ServerName + "/api/getderelationships.php?id=" + EnvironmentAsset);

        WWW www = new WWW("http://" + ServerName + "/api/getderelationships.php?id=" + EnvironmentAsset);
        yield return www;

        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        if (RPC == null)
        {
            RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
        }
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Failed To Get Data");
        }
        else
        {
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            try
            {
                Doc.LoadXml(www.text);
            }
            catch
            {
                Debug.LogError("Failed To Read XML Feed: "+www.text);
                // A response that is not XML ends the coroutine here, so AddRelationships is not
                // called.
                yield break;
            }
            XmlNodeList Lst = Doc.GetElementsByTagName("asset");
            foreach (XmlNode N in Lst)
            {
                GameObject G = null;
                int OID = int.Parse(N.Attributes["id"].Value);
                foreach (ObjectIndex OI in Created)
                {
                    if (OI.ID == OID)
                    {
                        G = OI.G;
                        break;
                    }
                }
                if (G != null)
                {
                    ShowRelated SL = G.GetComponent<ShowRelated>();
                    if (SL == null)
                    {
                        SL = G.AddComponent<ShowRelated>();
                    }
                    // Every built asset listed in the response gets the Show Related action, even
                    // when it has no relationships.
                    SL.Name = "Show Related Objects";

                    bool AnyEnergy = false;

                    foreach(XmlNode Nd in N.ChildNodes)
                    {
                        if (Nd.Name == "relationship")
                        {
                            RelInfo RI = new RelInfo();
                            // A relationship node without a "to" attribute is incoming: its "from"
                            // asset links to this asset.
                            XmlAttribute Frm=Nd.Attributes["to"];
                            if (Frm==null)
                            {
                                RI.from = int.Parse(Nd.Attributes["from"].Value);
                                RI.to = OID;
                                // Target/Src
                                RI.type = int.Parse(Nd.Attributes["rel"].Value);

                                if (Nd.ChildNodes.Count > 0)
                                {
                                    foreach (XmlNode Chain in Nd.ChildNodes)
                                    {
                                        if (Chain.Name == "chain")
                                        {
                                            int x = -1;
                                            foreach (XmlNode Link in Chain.ChildNodes)
                                            {
                                                x++;
                                                string Anchor = Link.Attributes["anchor"].Value;
                                                GameObject Connected = null;
                                                int ConnectedID = -1;
                                                Vector3 Pnt = new Vector3(0, 0, 0);
                                                int LinkID = int.Parse(Link.Attributes["id"].Value);
                                                // An empty anchor means "pos" is a world position.
                                                // "A:id" means "pos" is local to that asset, or to
                                                // this asset when the ID is its own.
                                                if (Anchor.Trim() == string.Empty)
                                                {
                                                    Pnt = StrToVector(Link.Attributes["pos"].Value);
                                                }
                                                else
                                                {
                                                    string[] Bits = Anchor.Split(new char[] { ':' });
                                                    if (Bits[0] == "A")
                                                    {
                                                        GameObject GOb = null;
                                                        ConnectedID = int.Parse(Bits[1]);
                                                        if (ConnectedID != OID)
                                                        {
                                                            foreach (ObjectIndex OI in Created)
                                                            {
                                                                if (OI.ID == ConnectedID)
                                                                {
                                                                    GOb = OI.G;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            GOb = G;
                                                        }
                                                        if (GOb != null)
                                                        {
                                                            Pnt = GOb.transform.TransformPoint(StrToVector(Link.Attributes["pos"].Value));
                                                        }
                                                        else
                                                        {
                                                            Debug.LogError("ERROR - Unable To Add Relative Chain Link - Parent Object ( " + Bits[1] + " ) Not Found");
                                                        }
                                                        Connected = GOb;
                                                    }
                                                }
                                                // The first link becomes an output pointing at the
                                                // next link, attached to the anchored object or to
                                                // this asset. A chain of one link has no next node,
                                                // so the lookup throws and the error is logged.
                                                if (x == 0)
                                                {
                                                    try
                                                    {
                                                        int Nxt = int.Parse(Chain.ChildNodes[x + 1].Attributes["id"].Value);
                                                        RPC.AddOutput(LinkID, RI.type, Pnt, Nxt, Connected ?? G);
                                                    }
                                                    catch (System.Exception e)
                                                    {
                                                        Debug.LogError("Cound Not Add First Point - " + e.Message + " / " + e.StackTrace);
                                                        Debug.Log(Chain.InnerXml);
                                                    }
                                                }
                                                else
                                                    if (x == Chain.ChildNodes.Count - 1)
                                                {
                                                    // The last link is an input on its anchored object,
                                                    // or a loose point with no next link when it has no
                                                    // anchor.
                                                    if (Connected != null)
                                                    {
                                                        RPC.AddInput(LinkID, RI.type, Pnt, ConnectedID, Connected);
                                                    }
                                                    else
                                                    {
                                                        RPC.AddPoint(LinkID, RI.type, Pnt, 0, null);
                                                    }
                                                }
                                                else
                                                {
                                                    // Middle links become points chained to the next
                                                    // link's ID.
                                                    int Nxt = int.Parse(Chain.ChildNodes[x + 1].Attributes["id"].Value);
                                                    RPC.AddPoint(LinkID, RI.type, Pnt, Nxt, null);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            Relations.Add(RI);
                            // Rating the object by the most basic scale is quickest. Run through all relationships to see if this is a physical relationship,
                            // and if so add an isolation monitor to the object for rollovers.
                            if (!AnyEnergy)
                            {
                                // The first relationship of an energy type adds Show Isolation
                                // Points; AnyEnergy keeps it to one per asset.
                                foreach (RelationInfo Inf in Relationships)
                                {
                                    if ((Inf.ID == RI.type) && (Inf.Energy))
                                    {
                                        ShowIsolation ISO = G.AddComponent<ShowIsolation>();
                                        ISO.Name = "Show Isolation Points";
                                        AnyEnergy = true;
                                    }
                                }
                            }
                        }
                        if (Nd.Name == "isolationpoint")
                        {
                            // Each child of an isolation point node holds a relationship type ID;
                            // an ID that is not known leaves the relationship name empty.
                            foreach (XmlNode Rel in Nd.ChildNodes)
                            {
                                IsolationPoint IP = G.AddComponent<IsolationPoint>();
                                    IP.Relationship = string.Empty;
                                int id = int.Parse(Rel.InnerText);
                                foreach (RelationInfo I in Relationships)
                                {
                                    if (I.ID == id)
                                    {
                                        IP.Relationship = I.Name;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        AddRelationships();
    }
    /// <summary>
    /// Rewrites an object's per-asset components from its asset XML. It replaces variables and
    /// interactions, sets the identity, adds focus and dashboard actions, records skin and colour,
    /// and creates MEASUREMENT variables as LoadObject does.
    /// </summary>
    void CopyProperties(GameObject G, ObjectDetail OD)
    {
        XmlNode Details = OD.Data;

        SharedVariable[] SVS = G.GetComponents<SharedVariable>();
        foreach (SharedVariable SV in SVS)
        {
            // Destroy takes effect at the end of the frame, so components copied from a cloned
            // model stay until then.
            Destroy(SV);
        }
        Interaction[] Interactions = G.GetComponents<Interaction>();
        foreach (Interaction I in Interactions)
        {
            Destroy(I);
        }

        string Colour = Details.Attributes["colour"].Value;

        Identity OBIdent = G.GetComponent<Identity>();
        if (OBIdent == null)
        {
            OBIdent = G.AddComponent<Identity>();
        }
        Debug.Log("Copying Properties Into Object " + G.name + " from " + OBIdent.Name);
        OBIdent.ARDIID = OD.ID;
        OBIdent.Name = OD.Name;

        // Can't set a value to this guy from the XML data, but we can set him to focus when asked, which is the point.
        FocusOnDynamic FS = G.AddComponent<FocusOnDynamic>();
        FS.Name = "Focus";

        // This will show the Asset / Site info Card on the Main UI
        ShowDashboard DB = G.AddComponent<ShowDashboard>();
        DB.ItemID = Details.Attributes["id"].Value;
        DB.Name = "Show Dashboard";

        TextureDetail Text = new TextureDetail();
        // The colour attribute is required; a leading '#' is trimmed before parsing.
        Text.Colour = HexToRGB(Colour.TrimStart('#').ToUpper());
        Text.Ob = G;

        int SkinID = int.Parse(Details.Attributes["skin"].Value);
        if (TextureList.ContainsKey(SkinID))
        {
            TextureList[SkinID].Add(Text);
        }
        else
        {
            TextureList.Add(SkinID, new List<TextureDetail>());
            TextureList[SkinID].Add(Text);
        }

        // Add any shared values
        foreach (XmlNode LV in Details.ChildNodes)
        {
            if (LV.Name == "value")
            {
                int PID = int.Parse(LV.Attributes["id"].Value);
                foreach (PropertyInfo PI in PropertyList)
                {
                    if (PI.ID == PID)
                    {
                        if (PI.TypeName == "MEASUREMENT")
                        {
                            SharedVariable SV = G.AddComponent<SharedVariable>();
                            SV.Name = PI.Name;
                            string Measurement = LV.Attributes["measurement"].Value;

                            if (Measurement.Length > 0)
                            {
                                if (Measurement[0] == '@')
                                {
                                    SV.Value = "0";
                                    if (DSS == null)
                                    {
                                        DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                    }
                                    // Interactive is the default version.
                                    if (Mode == BuildMode.Interactive)
                                    {
                                        // Gives the data key "asset:value:source", built the same
                                        // way as in LoadObject, with an optional fourth part as
                                        // the starting value.
                                        string[] S = Measurement.Split(new char[] { ':' });
                                        DSS.AddData(SV, Details.Attributes["id"].Value + ":" + LV.Attributes["id"].Value + ":" + S[0].Substring(1),true);
                                        if (S.Length > 3)
                                        {
                                            SV.Value = S[3];
                                        }
                                        
                                    }
                                }
                                else
                                {
                                    SV.Value = Measurement;
                                }
                            }
                            SV.Minimum = float.Parse(LV.Attributes["min"].Value);
                            SV.Maximum = float.Parse(LV.Attributes["max"].Value);
                            SV.Format = "{0:f" + LV.Attributes["places"].Value + "}" + LV.Attributes["units"].Value;
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fetches environment tags and appends each tag name to the Tagged component of its asset's
    /// object, then reloads the search index.
    /// </summary>
    IEnumerator LoadTags()
    {
        Debug.LogWarning("Querying... http://" + ServerName + "/api/getenvtags.php?id=" + EnvironmentAsset);

        WWW www = new WWW("http://" + ServerName + "/api/getenvtags.php?id=" + EnvironmentAsset);
        yield return www;
        bool Any = false;
        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        if (RPC == null)
        {
            RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Failed To Get Data");
        }
        else
        {
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            Doc.LoadXml(www.text);
            XmlNodeList Lst = Doc.GetElementsByTagName("tag");
            foreach (XmlNode Nd in Lst)
            {
                int AssetID = int.Parse(Nd.Attributes["asset"].Value);
                GameObject G = null;
                foreach (ObjectIndex OI in Created)
                {
                    if (OI.ID == AssetID)
                    {
                        G = OI.G;
                        break;
                    }
                }
                if (G != null)
                {
                    Tagged SV = G.GetComponent<Tagged>();
                    if (SV == null)
                    {
                        SV = G.AddComponent<Tagged>();
                        SV.Tags = new string[1];
                        SV.Tags[0] = Nd.Attributes["name"].Value;
                    }
                    else
                    {
                        // Arrays cannot grow, so the tags are copied into one that is one element
                        // longer: ["A","B"] plus "C" gives ["A","B","C"].
                        string[] nw = new string[SV.Tags.Length + 1];
                        int x = 0;
                        while (x < SV.Tags.Length)
                        {
                            nw[x] = SV.Tags[x];
                            x++;
                        }
                          nw[SV.Tags.Length]= Nd.Attributes["name"].Value;
                        SV.Tags = nw;
                    }
                }
            }
        }
        // The search index is reloaded even when the request failed.
        SearchIndex IS = DataCore.GetCore().GetComponent<SearchIndex>();
        if (IS != null)
        {
            IS.Reload();
        }
    }

    }
