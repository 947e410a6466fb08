/*
 * Builds a 3D scene from a web server in stages. Startup fetches the floor model and the system
 * configuration in parallel, and whichever arrives second requests the asset list. Each asset
 * first appears as a cube placeholder and joins the ObjectsPresent queue. Update then pumps that
 * queue one entry at a time: it fetches the asset's details and its model (text OBJ or asset
 * bundle), which replaces the placeholder. When the queue empties, relationship links, indexes and
 * textures are added. Queue order, the Loading flag and the shared
 * LoadingDoc/Location/Facing/Scaling fields tie these steps together, so only one asset may be in
 * flight at once.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

public class FullEnvBuild : MonoBehaviour
{
		/// <summary>
		/// Stays true until AddRelationships has finished the whole build, so other components can
		/// tell a partial scene from a complete one.
		/// </summary>
		[HideInInspector]
		public bool IsLoading = true;

		/// <summary>
		/// Root of the floor model; every placeholder, built asset and bound child is parented
		/// under it, so it must exist before LoadObjectList runs.
		/// </summary>
		private GameObject Environment;

		public Material DrawnIn;
		public Material Asset;
		public LayerMask InteractionLayer;
		/// <summary>
		/// Layer given to every asset and its children; EnvironmentLayerNumber is used only for the
		/// floor model.
		/// </summary>
		public int LayerNumber;
		public int EnvironmentLayerNumber;
		public Shader DefaultAlarmShader;
		public string DefaultAlarmAnimation;
		/// <summary>
		/// In Interactive mode each alert on an asset also gets a DigitalAlarmResponse; other modes
		/// only get the trigger property.
		/// </summary>
		public BuildMode Mode = BuildMode.Interactive;

		public Texture2D ScaleZeroBased;
		public Texture2D ScaleZeroCenter;
		public Texture2D ScaleDifferential;

		private string ServerName;
		/// <summary>
		/// Set once Load has started the first requests, so Start and Update never start them
		/// twice.
		/// </summary>
		private bool Initialised;
		/// <summary>
		/// True while the queue should be pumped; cleared when the queue runs empty.
		/// </summary>
		private bool Loadable;
		/// <summary>
		/// Set while one asset's details or model are being fetched; every completion path clears
		/// it so Update moves to the next queue entry.
		/// </summary>
		private bool Loading;
		/// <summary>
		/// Every built asset with its server ID, searched by AddRelationships to find both ends of
		/// each link.
		/// </summary>
		private List<ObjectIndex> Created = new List<ObjectIndex>();
		/// <summary>
		/// Location, Scaling and Facing hold the transform parsed by LoadObjectDetails for the
		/// asset in flight; LoadObject and LoadBundleObject read them when the model arrives.
		/// </summary>
		private Vector3 Location;
		private Vector3 Scaling;
		private Quaternion Facing;
		/// <summary>
		/// -1 means no fade is running.
		/// </summary>
		private float FadeIn = -1;
		private int ItemID;
		/// <summary>
		/// ConfigLoaded and EnvLoaded together form a handshake: whichever of LoadSysConfig and
		/// LoadEnvironment finishes last starts the asset-list request.
		/// </summary>
		private bool ConfigLoaded;
		private bool EnvLoaded;
		/// <summary>
		/// Set when the last queued asset is handled; it hides the loading overlay and triggers
		/// AddRelationships once.
		/// </summary>
		private bool Complete = false;
		/// <summary>
		/// Relationship types from the configuration, while Relations holds the actual links
		/// between asset IDs.
		/// </summary>
		private List<RelationInfo> Relationships = new List<RelationInfo>();
		/// <summary>
		/// Keyed by model ID, so later assets sharing a model clone the first built instance
		/// instead of downloading it again.
		/// </summary>
		private Dictionary<int, ModelCacheDetail> CachedModels = new Dictionary<int, ModelCacheDetail>();
		/// <summary>
		/// Queue length when the list arrived, used as the denominator of the progress bar; OnGUI
		/// raises it if bound entries push the queue longer.
		/// </summary>
		private int InitialTotal = 0;
		/// <summary>
		/// Work queue: index 0 is always the asset being loaded, and each finished or failed load
		/// removes exactly that entry.
		/// </summary>
		private List<ObjectDetail> ObjectsPresent = new List<ObjectDetail>();
		public Texture Black;
		public Texture White;
		private List<RelInfo> Relations = new List<RelInfo>();
		/// <summary>
		/// Skin and colour requests; an entry's Ob is filled in when its model is built and used by
		/// LoadTextures at the end.
		/// </summary>
		private List<TextureDetail> TexDetail = new List<TextureDetail>();
		/// <summary>
		/// Details document of the asset in flight, set by LoadObjectDetails and read later by
		/// LoadObject and LoadBundleObject.
		/// </summary>
		private XmlDocument LoadingDoc;
		private bool RelationshipsAdded;
		private bool TextureLoading;
		

		#region Connection
    void Start () 
		{
				// Clears Unity's downloaded asset bundle cache, so each bundle is fetched fresh.
				Caching.CleanCache();
				ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebServerURL;
				Debug.Log("Using "+ServerName);
				// With no URL here, Update retries with another component's URL.
				if(ServerName != null && ServerName != string.Empty)
				{
						Load();
				}
		}

		void Load()
		{
				// Live data polling is switched off during the build and switched back on in
				// AddRelationships.
				DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
				DSS.enabled = false;
				Debug.Log("Environment Build Starting From '"+ServerName+"'");
				if(!Initialised && ServerName != string.Empty)
				{
						Initialised = true;
						// The same array is passed to both coroutines. StartCoroutine runs each up
						// to its first yield at once, so the first one has already read the ID 3
						// before para[0] becomes 1.
						object[] Para = new object[1];
						Para[0] = 3;
						StartCoroutine(RequestEnvironmentModel(Para));
						Para[0] = 1;
						StartCoroutine(RequestSystemDetail(Para));
				}
		}

		IEnumerator RequestEnvironmentModel(object[] para)
		{
				int ID = (int) para[0];
				WWW www = new WWW("http://"+ServerName+"/api/getenvmodel.php?id="+ID);
				yield return www;
				LoadEnvironment(www.text);
		}

		IEnumerator RequestEnvironmentDetails(object[] para)
		{
				int ID = (int) para[0];
				Debug.Log("Loading Environment Objects...");
				WWW www = new WWW("http://"+ServerName+"/api/getenvdetail.php?rels=no&id="+ID);
				yield return www;
				Debug.Log("Environment Objects Successfully Loaded.");
				// The list is fetched with relationships turned off; links come later from each
				// asset's own details.
				LoadObjectList(www.text);
		}

		IEnumerator RequestSystemDetail(object[] para)
		{
				Debug.Log("Loading System Information From http://"+ServerName+"/api/getconfiguration.php");
				WWW www = new WWW("http://"+ServerName+"/api/getconfiguration.php");
				yield return www;
				Debug.Log("System Configuration Successfully Loaded.");
				LoadSysConfig(www.text);
		}

		void GetObjectModel(int ID)
		{
				// A cached model is reused by cloning. A model that came from text is cloned
				// through LoadObject with an empty string, and a bundle model is cloned through
				// LoadBundleObject with a null bundle.
				if(CachedModels.ContainsKey(ID))
				{
						ModelCacheDetail MCD = CachedModels[ID];
						if(!MCD.WasBundle)
						{
							LoadObject(string.Empty, MCD.Model);
						}
						else
						{
							Debug.Log("Recycling Object Model");
							LoadBundleObject(null, MCD.Model);
						}
				}
				else
				{
						// The ID is passed as a string and parsed back to an int inside the
						// coroutine for the cache key.
						object[] Para = new object[1];
						Para[0] = ID.ToString();
						StartCoroutine(RequestObjectModel(Para));
				}
		}

		IEnumerator RequestObjectModel(object[] para)
		{
				string ID = (string) para[0];
				int IDn = int.Parse(ID);
				WWW www = new WWW("http://"+ServerName+"/api/getobjmodel.php?id="+ID);
				yield return www;
				// The content type may carry a charset. A failed request, or a reply that is neither
				// text nor a bundle, leaves the placeholder and moves on to the next asset.
				string Type;
				www.responseHeaders.TryGetValue("CONTENT-TYPE", out Type);
				bool IsText = string.IsNullOrEmpty(www.error) && Type != null && Type.StartsWith("text/plain");
				AssetBundle Bundle = (IsText || !string.IsNullOrEmpty(www.error)) ? null : www.assetBundle;
				if(IsText)
				{
						GameObject G = LoadObject(www.text, null);
				    CachedModels.Add(IDn, new ModelCacheDetail(G, false));
				}
				else if(Bundle != null)
				{
						GameObject G = LoadBundleObject(Bundle, null);
						CachedModels.Add(IDn, new ModelCacheDetail(G, true));
				}
				else
				{
						Debug.LogError("Model "+ID+" Not Loaded: "+www.error);
						ObjectsPresent.RemoveAt(0);
						Loading = false;
				}
		}

		IEnumerator RequestObjectDetails(object[] para)
		{
				// Loading is already set by Update; setting it again keeps the flag right when
				// this is started some other way.
				Loading = true;
				int ID = (int) para[0];
				WWW www = new WWW("http://"+ServerName+"/api/getall.php?asset="+ID);
				yield return www;
				ItemID = ID;
				// A second parameter marks a bound entry: its target is an existing child object,
				// so only its identity and properties are updated, not rebuilt.
				if(para.Length>1)
				{
						GameObject G = (GameObject) para[1];
						LoadBoundDetails(G,www.text);
				}
				else
				{
						LoadObjectDetails(www.text);
				}
		}
		#endregion
		#region Loading
		void LoadEnvironment(string S)
		{
				Debug.Log("Loading Environment from OBJ Model File...");
				Debug.Log(S);
				// Turns the OBJ text into a mesh object, then shifts it by a fixed offset and
				// turns it -90 degrees on X so the model's up axis becomes Unity's Y.
				Environment = OBJCreator.CreateFromText(S, "Floor 1", false);
				Environment.GetComponent<Renderer>().material = DrawnIn;
				Vector3 Offset = Environment.GetComponent<Renderer>().bounds.center;
				Environment.transform.position -= new Vector3(10,0,-10);
				Environment.transform.rotation = Quaternion.Euler(new Vector3(-90,0,0));
				Environment.layer = EnvironmentLayerNumber;
				EnvLoaded = true;
				MeshFilter MF = Environment.GetComponent<MeshFilter>();
				// The mesh collider reuses the render mesh so the floor can be hit by raycasts.
				MeshCollider MC = Environment.AddComponent<MeshCollider>();
				MC.sharedMesh = MF.sharedMesh;
				if(ConfigLoaded)
				{
						object[] para = new object[1];
						para[0] = 1;
						StartCoroutine(RequestEnvironmentDetails(para));
				}
		}

		void LoadObjectList(string S)
		{
				XmlDocument XDoc = new XmlDocument();
				XDoc.LoadXml(S);
				// Each asset element needs name, id and position attributes; a missing one throws
				// and aborts the whole list.
				XmlNodeList XNL = XDoc.GetElementsByTagName("asset");
				foreach(XmlNode X in XNL)
				{
						ObjectDetail OD = new ObjectDetail();
						OD.Name = X.Attributes["name"].Value;
						int.TryParse(X.Attributes["id"].Value, out OD.ID);
						GameObject G = GameObject.CreatePrimitive(PrimitiveType.Cube);
						G.name = OD.Name;
						XmlNode Model = X.Attributes.GetNamedItem("model");
						string Position = X.Attributes["position"].Value;
						string[] Coordinates = Position.Split(new char[1]{','});
						Vector3 Pos = Vector3.zero;
						// Two coordinates are plan-view x,z divided by 10: "50,30" becomes (5, 0,
						// 3). Three coordinates are used as given; one coordinate throws at
						// Coordinates[1].
						if(Coordinates.Length==2)
						{
								float.TryParse(Coordinates[0], out Pos.x);
								float.TryParse(Coordinates[1], out Pos.z);
								Pos/=10;
						}
						else
						{
								float.TryParse(Coordinates[0], out Pos.x);
								float.TryParse(Coordinates[1], out Pos.y);
								float.TryParse(Coordinates[2], out Pos.z);
						}
						G.transform.parent = Environment.transform;
						// The half-size cube is a visible, clickable placeholder until the real
						// model replaces it.
						G.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
						G.transform.localRotation = Quaternion.identity;
						G.transform.localPosition = Pos;
						G.tag = "Visualisation";
						G.layer = LayerNumber;
						G.AddComponent<BoxCollider>();
						OD.Temporary = G;
								ObjectsPresent.Add(OD);
				}
				// Setting Loadable hands the queue to Update, which starts fetching details one
				// asset at a time.
				InitialTotal = ObjectsPresent.Count;
				Loadable = true;
				Loading = false;
		}

		void OnGUI()
		{
				// The black cover is drawn only while the queue is empty, which during loading
				// means before the asset list has arrived.
				if(!Complete || FadeIn != -1)
				{
						if(FadeIn != -1)
						{
								float alpha = FadeIn - Time.time;
								if(alpha>1)
								{
										FadeIn = -1;
								}
								GUI.color = new Color(1,1,1,alpha);
						}
						if(ObjectsPresent.Count == 0)
						{
								GUI.DrawTexture(new Rect(0, 0, Screen.width+1, Screen.height+1), Black);
						}
						GUI.color = Color.white;
				}
				if(!Complete)
				{
						// Bound entries added during loading can make the queue longer than the
						// first count, so the total grows with them.
						if(ObjectsPresent.Count>InitialTotal)
						{
								InitialTotal = ObjectsPresent.Count;
						}
						if(!Initialised)
						{
								GUI.Label(new Rect(40, Screen.height-30, Screen.width-40, 60), "Connecting...");
						}
						else if(ObjectsPresent.Count == 0)
						{
								GUI.Label(new Rect(40, Screen.height-30, Screen.width-40, 20), "Downloading Details");
						}
						else
						{
								GUI.Label(new Rect(40, Screen.height-75, Screen.width-40, 20), "Downloading Objects ( "+ObjectsPresent.Count+" / "+InitialTotal+" )");
								// Fraction done, e.g. 40 assets with 10 left gives 1 - 10/40 =
								// 0.75, so the white fill covers 75% of the inner bar.
								float Decimal = 1f-((float)ObjectsPresent.Count / (float)InitialTotal);
								Rect PageDisplay = new Rect(40, Screen.height-45, Screen.width-80, 20);
								GUI.DrawTexture(PageDisplay, White);
								Rect Shown = new Rect(PageDisplay.x+2, PageDisplay.y+2, PageDisplay.width-4, PageDisplay.height-4);
								GUI.DrawTexture(Shown, Black);
								Shown = new Rect(Shown.x,Shown.y,Shown.width*Decimal,Shown.height);
								GUI.DrawTexture(Shown, White);
						}
				}
		}

		void LoadSysConfig(string S)
		{
				DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
				try
				{
				Debug.Log("Loading Configuration: "+S);
				XmlDocument XDoc = new XmlDocument();
				XDoc.LoadXml(S);
				List<DisplayModeInfo> List = new List<DisplayModeInfo>();
				XmlNodeList Properties = XDoc.GetElementsByTagName("property");
				foreach(XmlNode X in Properties)
				{
						// Only MEASUREMENT properties become heat-map display modes, each with a 0
						// to 100 default range and a floating scale.
						if(X.Attributes["type"].Value == "MEASUREMENT")
						{
								// Heat Map Properties
								DisplayModeInfo DMI = new DisplayModeInfo();
								DMI.Name = X.Attributes["name"].Value;
								DMI.Title = X.Attributes["name"].Value;
								DMI.ReplaceOthers = true;
								DMI.DefaultRange = new Vector2(0,100);
								DMI.ScaleImage = ScaleZeroBased;
								DMI.DifferentialScaleImage = ScaleDifferential;
								DMI.Style = DisplayModeInfo.ViewStyle.plain;
								DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
								DMI.RangeStyle = DisplayModeInfo.RangeType.floating;
								List.Add(DMI);
						}
				}
				// The new array replaces every display mode on the component, not just adds to it.
				DMB.DisplayModes = List.ToArray();
				Properties = XDoc.GetElementsByTagName("relationship");
				foreach(XmlNode X in Properties)
				{
						RelationInfo RI = new RelationInfo();
						RI.ID = int.Parse(X.Attributes["id"].Value);
						RI.Name = X.Attributes["name"].Value;
						RI.UpName = X.Attributes["upname"].Value;
						RI.DownName = X.Attributes["downname"].Value;
						RI.Passes = X.Attributes["passes"].Value;
						RI.TypeName = X.Attributes["type"].Value;
						try
						{
						Debug.Log("Loading Relationship Colour: "+X.Attributes["colour"].Value.Substring(1));
						// The leading '#' is dropped and the text is upper-cased because HexToInt
						// only knows uppercase digits; a malformed colour throws and falls back to
						// white.
						RI.Colour = HexToRGB(X.Attributes["colour"].Value.Substring(1).ToUpper());
						}
						catch
						{
								RI.Colour = Color.white;
						}
						Relationships.Add(RI);
				}
				}catch
				{Debug.Log("Exception!");}
				// Set even when parsing failed in the outer catch, so a bad configuration still
				// lets the asset list load.
				ConfigLoaded = true;
				if(EnvLoaded)
				{
						object[] para = new object[1];
						para[0] = 1;
						StartCoroutine(RequestEnvironmentDetails(para));
				}
		}

		/// <summary>
		/// Maps a value 0 to 15 to its uppercase hex digit; other values throw
		/// IndexOutOfRangeException.
		/// </summary>
		string GetHex(int val)
		{
				string Hex = "0123456789ABCDEF";
				return string.Empty + Hex[val];
		}

		int HexToInt(char hex)
		{
				// Any character not listed, including lowercase a to f, counts as 0.
				switch(hex)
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
		/// Expects at least six uppercase hex digits and no '#', read as RR GG BB pairs: "FF8000"
		/// gives 255, 128 and 0, so about (1, 0.502, 0, 1). Shorter input throws, which callers
		/// catch.
		/// </summary>
		Color HexToRGB(string color)
		{
				float res = HexToInt(color[1])+(HexToInt(color[0])*16f);
				float res2 = HexToInt(color[3])+(HexToInt(color[2])*16f);
				float res3 = HexToInt(color[5])+(HexToInt(color[4])*16f);
				float red = res/255;
				float green = res2/255;
				float blue = res3/255;
				Color retValue = new Color{
						r = red,
						g = green,
						b = blue,
						a = 1
				};
				return retValue;
		}
		#endregion
		#region Building GameObjects

		/// <summary>
		/// Sets the asset layer on the object and every descendant, depth first.
		/// </summary>
		void SetChildLayer(GameObject G)
		{
				G.layer = LayerNumber;
				for(int I=0;I<G.transform.childCount;I++)
				{
						SetChildLayer(G.transform.GetChild(I).gameObject);
				}
		}

		/// <summary>
		/// Builds either from a freshly downloaded bundle or, when Bundle is null, by cloning a
		/// cached instance, then places the result with the transform and details of the asset in
		/// flight.
		/// </summary>
		GameObject LoadBundleObject(AssetBundle Bundle, GameObject CloneFrom = null)
		{
				GameObject Output = null;
				if(Bundle != null)
				{
						Bundle.LoadAllAssets();
						Output = (GameObject) GameObject.Instantiate(Bundle.mainAsset);
						// Unload(false) frees the bundle but keeps the objects already loaded from
						// it, so the instance and later clones stay valid.
						Bundle.Unload(false);
				}
				else
				{
				Output = (GameObject) GameObject.Instantiate(CloneFrom);
				}
				float X = Location.x;
				float Y = Location.y;
				float Z = Location.z;
				Vector3 Pos = new Vector3(X,Y,Z);
				Output.transform.parent = Environment.transform;
				Output.transform.localPosition = Pos;
				Output.transform.localRotation = Facing;
				Output.transform.localScale = Scaling;
				string Name = string.Empty;
				// The details document must have name and id elements; a missing one throws before
				// the queue is advanced.
				XmlNode Temp = LoadingDoc.GetElementsByTagName("name")[0];
				Name = Temp.InnerText;
				Output.name = Name;
				Temp = LoadingDoc.GetElementsByTagName("id")[0];
				string ID = Temp.InnerText;
				int Index = int.Parse(ID);
				// Every queue entry with this ID loses its placeholder, not just the head.
				foreach(ObjectDetail CheckOD in ObjectsPresent)
				{
						if(CheckOD.ID == Index)
						{
								if(CheckOD.Temporary!=null)
								{
										GameObject.Destroy(CheckOD.Temporary);
								}
						}
				}
				Debug.Log("Loaded Bundle Object "+ID);
				Output.layer = LayerNumber;
				SetChildLayer(Output);
				// Each component that carries a shared value is made clickable and searchable, and
				// gets an Identity named after its object if it has none.
				SharedProperty[] Shareds = Output.GetComponentsInChildren<SharedProperty>();
				foreach(SharedProperty Sh in Shareds)
				{
						Sh.gameObject.layer = LayerNumber;
						Sh.gameObject.tag = "Visualisation";
						Identity I = Sh.gameObject.GetComponent<Identity>();
						if(I == null)
						{
								I = Sh.gameObject.AddComponent<Identity>();
								I.Name = Sh.gameObject.name;
								I.Searchable = true;
						}
				}
				ObjectIndex OI = new ObjectIndex();
				OI.G = Output;
				OI.ID = Index;
				Created.Add(OI);
				// LoadObjectDetails queues a texture entry before asking for the model, so the
				// newest entry without an object belongs to this asset.
				if(TexDetail.Count>0 && TexDetail[TexDetail.Count-1].Ob==null)
				{
						// Texture Only Arrives after XML Model Return - This is safe bet for now
						TexDetail[TexDetail.Count-1].Ob = Output;
				}
				// Only the first binding element is read; it may queue bound child objects at the
				// end of ObjectsPresent.
				XmlNodeList Bindings = LoadingDoc.GetElementsByTagName("binding");
				if(Bindings.Count!=0)
				{
						LoadObjectBindings(Output, Bindings[0]);
				}
				else
				{
						Debug.Log("No Bindings Set or None Required");
				}
				// Removing the head ends this asset's turn, and clearing Loading lets Update start
				// the next entry.
				ObjectsPresent.RemoveAt(0);
				if(ObjectsPresent.Count == 0)
				{
						Complete = true;
						Loadable = false;
				}
				Loading = false;
				InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
				if(IS != null)
				{
						IS.UpdateList();
				}
				return Output;
		}

		/// <summary>
		/// Handles a bound entry: the details of an asset that is already a child of a built model.
		/// It renames that child's identity and links its values to existing or new shared
		/// variables.
		/// </summary>
		void LoadBoundDetails(GameObject G, string S)
		{
				Debug.Log("Loading Bound Details for "+G.name);
				XmlDocument XDoc = new XmlDocument();
				try
				{
				XDoc.LoadXml(S);
				string Name = XDoc.GetElementsByTagName("name")[0].InnerText;
				string Description = XDoc.GetElementsByTagName("description")[0].InnerText;
				Identity I = G.GetComponent<Identity>();
				if(I!=null)
				{
						I.Name = Name;
						I.Description = Description;
						I.Searchable = true;
				}
				// Only the bound object's own Identity stays searchable, so nested parts do not
				// show up as separate search hits.
				Identity[] IDS = G.GetComponentsInChildren<Identity>();
				foreach(Identity Core in IDS)
				{
						if(Core!=I)
						{
								Core.Searchable = false;
						}
				}
				DynamicServerSource Source = DataCore.GetCore().GetComponent<DynamicServerSource>();
				AssetBindingDetail BD = G.GetComponent<AssetBindingDetail>();
				SharedProperty[] Shares = G.GetComponents<SharedProperty>();
				XmlNodeList Properties = XDoc.GetElementsByTagName("properties")[0].ChildNodes;
				foreach(XmlNode Node in Properties)
				{
						SharedVariable Use = null;
						try
						{
						string Type = Node.Attributes["type"].Value;
						int ID = int.Parse(Node.Attributes["id"].Value);
						string Name2 = Node.Attributes["name"].Value;
						bool Reuse = false;
						if(BD!=null)
						{
								// A property whose ID matches a binding reuses the shared property
								// named by the binding's FromName. A binding with no such property
								// makes the loop skip to the next binding.
								foreach(AssetBindingDetail.PropertyBinding PB in BD.PropBindings)
								{
										if(PB.ARDIPropID == ID)
										{
												Reuse = true;
												foreach(SharedProperty Prop in Shares)
												{
														if(Prop.Name == PB.FromName)
														{
																Debug.Log("Reusing existing property "+PB.FromName+" as "+PB.ToName);
																Use = (SharedVariable) Prop;
														}
												}
												if(Use == null)
												{
														continue;
												}
										}
								}
						}
						else
						{
								Debug.Log("Object Does Not Have Binding Details.");
						}
						// With no reusable property, a new variable is added under the server's
						// property name.
						if(Use==null)
						{
								Debug.Log("Unable to find bound property - creating a new one!");
								Use = G.AddComponent<SharedVariable>();
								Use.Name = Name2;
						}
						string Text = string.Empty;
						if(Type == "MEASUREMENT")
						{
								foreach(XmlNode SubNode in Node.ChildNodes)
								{
										if(SubNode.Name == "units")
										{
												Use.Format = "{0}"+SubNode.InnerText;
										}
										if(SubNode.Name == "measurement")
										{
												Use.Set(SubNode.InnerText, true);
												XmlNode Ext = SubNode.Attributes.GetNamedItem("external");
												if(Ext!=null)
												{
														// An external tag registers the variable with the
														// live data source, so its value is updated after
														// loading.
														Source.AddData(Use, Ext.Value, true);
												}
										}
										if(SubNode.Name == "min" || SubNode.Name=="minimum")
										{
												Use.Minimum = float.Parse(SubNode.InnerText);
										}
										if(SubNode.Name == "max" || SubNode.Name=="maximum")
										{
												Use.Maximum = float.Parse(SubNode.InnerText);
										}
								}
						}
						if(Type == "STATUS")
						{
								// Default state labels are Off and On. Both on and off texts must
								// be given to replace them, e.g. off "Stopped" and on "Running"
								// give "|0=Stopped|1=Running".
								string Format = "|0=Off|1=On";
								string On = string.Empty;
								string Off = string.Empty;
								foreach(XmlNode SubNode in Node.ChildNodes)
								{
										if(SubNode.Name == "on")
										{
												On = SubNode.InnerText;
										}
										if(SubNode.Name =="off")
										{
												Off = SubNode.InnerText;
										}
										if(SubNode.Name == "state")
										{
												Use.Set(SubNode.InnerText, true);
												XmlNode Ext = SubNode.Attributes.GetNamedItem("external");
												if(Ext!=null)
												{
														Source.AddData(Use, Ext.Value, true);
												}
										}
								}
								if(On != string.Empty && Off != string.Empty)
								{
										Format = "|0="+Off+"|1="+On;
								}
								Use.Format = Format;
								Use.Minimum = 0;
								Use.Maximum = 0;
						}
				}
				catch(Exception E)
				{
						Debug.Log("EXCEPTION - "+E.Message);
				}
				}
				}catch{}
				// Runs even when parsing failed, so a bad bound entry is dropped instead of
				// stalling the queue.
				ObjectsPresent.RemoveAt(0);
				if(ObjectsPresent.Count == 0)
				{
						Complete = true;
						Loadable = false;
				}
				Loading = false;
		}

		/// <summary>
		/// Depth-first search for a descendant whose names along the way match Route, e.g.
		/// "Pump/Motor" finds child Pump and then its child Motor. It tries further siblings when a
		/// branch fails, and returns null when nothing matches.
		/// </summary>
		GameObject FollowPath(GameObject Base, int Depth, ref string[] Route)
		{
				for(int I=0;I<Base.transform.childCount;I++)
				{
						if(Base.transform.GetChild(I).name == Route[Depth])
						{
								Depth++;
								if(Depth>=Route.Length)
								{
									return Base.transform.GetChild(I).gameObject;
								}
								GameObject Test = FollowPath(Base.transform.GetChild(I).gameObject, Depth, ref Route);
								if(Test!=null)
								{
									return Test;
								}
						}
				}
				return null;
		}

		void LoadObjectBindings(GameObject G, XmlNode N)
		{
				Debug.Log("Loading Bindings & Connecting to ARDI");
				foreach(XmlNode Node in N.ChildNodes)
				{
						if(Node.Name == "identity")
						{
								// Each identity element names a child path inside the built model
								// and the server asset it stands for.
								string[] Route = Node.Attributes["path"].Value.Split(new char[1]{'/'});
								GameObject Target = FollowPath(G, 0, ref Route);
								if(Target==null)
								{
										Debug.Log("Unable To Find Bound Object "+Node.Attributes["path"].Value);
										// A path that cannot be found stops all remaining
										// identities in this binding, not just this one.
										break;
								}
								Debug.Log("Found Bound Object!");
								string BoundTo = Node.Attributes["boundto"].Value;
								int BoundID = 0;
								int.TryParse(BoundTo, out BoundID);
								// A boundto that is missing a number or is 0 is treated as unbound
								// and skipped.
								if(BoundID==0)
								{
										continue;
								}
								string FromName = Node.Attributes["fromname"].Value;
								string ToName = Node.Attributes["toname"].Value;
								int ID = BoundID;
								// The binding component keeps the property ID mapping that
								// LoadBoundDetails uses later to reuse existing shared properties.
								AssetBindingDetail ABD = Target.AddComponent<AssetBindingDetail>();
								ABD.NewIdentity = ToName;
								SharedProperty[] Shares = Target.GetComponents<SharedProperty>();
								foreach(XmlNode PropNode in Node.ChildNodes)
								{
										if(PropNode.Name=="property")
										{
												BoundTo = PropNode.Attributes["boundto"].Value;
												BoundID = 0;
												int.TryParse(BoundTo, out BoundID);
												if(BoundID == 0)
												{
														continue;
												}
												int PID = BoundID;
												string FromVar = PropNode.Attributes["fromname"].Value;
												string ToVar = PropNode.Attributes["toname"].Value;
												AssetBindingDetail.PropertyBinding PB = new AssetBindingDetail.PropertyBinding();
												PB.FromName = FromVar;
												PB.ToName = ToVar;
												PB.ARDIPropID = PID;
												ABD.PropBindings.Add(PB);
										}
								}
								// The found child, not a new cube, becomes the entry's object, and
								// the bound style makes Update send it to LoadBoundDetails.
								ObjectDetail OD = new ObjectDetail();
								OD.Style = ObjectDetail.ObjectStyle.bound;
								OD.ID = ID;
								OD.Temporary = Target;
								OD.Name = FromName;
								ObjectsPresent.Add(OD);
						}
				}
		}

		/// <summary>
		/// Builds an asset from OBJ text, or clones a cached model when S is empty. It then adds
		/// the identity, values, alarms, relationships and actions described in LoadingDoc.
		/// </summary>
		GameObject LoadObject(string S, GameObject CloneFrom = null)
		{
				GameObject G = null;
				if(S != string.Empty)
				{
					G = OBJCreator.CreateFromText(S, "AssetInfo", false);
				}
				else
				{
						G = (GameObject) GameObject.Instantiate(CloneFrom);
						// The copy starts without the first asset's identity, values and actions.
						foreach(MonoBehaviour Copied in G.GetComponentsInChildren<MonoBehaviour>()) GameObject.Destroy(Copied);
				}
				// Needs a Renderer on the root object, which OBJCreator output and clones of it
				// are expected to have.
				G.GetComponent<Renderer>().material = Asset;
				float X = Location.x;
				float Y = Location.y;
				float Z = Location.z;
				Vector3 Pos = new Vector3(X,Y,Z);
				G.transform.parent = Environment.transform;
				G.transform.localPosition = Pos;
				G.transform.localRotation = Facing;
				G.transform.localScale = Scaling;
				string Name = string.Empty;
				XmlNode Temp = LoadingDoc.GetElementsByTagName("name")[0];
				Name = Temp.InnerText;
				G.name = Name;
				Temp = LoadingDoc.GetElementsByTagName("id")[0];
				string ID = Temp.InnerText;
				int Index = int.Parse(ID);
				foreach(ObjectDetail CheckOD in ObjectsPresent)
				{
						if(CheckOD.ID == Index)
						{
								if(CheckOD.Temporary!=null)
								{
									GameObject.Destroy(CheckOD.Temporary);
								}
						}
				}
				Debug.Log("Building Object "+ID);
				G.tag = "Visualisation";
				G.layer = LayerNumber;
				G.AddComponent<BoxCollider>();
				Identity I = G.AddComponent<Identity>();
				I.Name = Name;
				I.ARDIID = Index;
				I.Searchable = true;
				Temp = LoadingDoc.GetElementsByTagName("description")[0];
				I.Description = Temp.InnerText;
				Temp = LoadingDoc.GetElementsByTagName("properties")[0];
				foreach(XmlNode Prop in Temp.ChildNodes)
				{
						XmlNode Type = Prop.Attributes.GetNamedItem("type"); 
						if(Type!=null)
						{
								// An ARTAG property defaults to no rotation and 0.2 scale. Its
								// position and scale need three comma parts, and its rotation
								// needs four, read as raw quaternion x, y, z, w.
								if(Type.Value == "ARTAG")
								{
										Debug.Log("AR TAG DETECTED");
										HasARTag HAT = G.AddComponent<HasARTag>();
										HAT.Rotation = Quaternion.identity;
										HAT.Scaling = new Vector3(0.2f,0.2f,0.2f);
										foreach(XmlNode SubNode in Prop.ChildNodes)
										{
												if(SubNode.Name == "tagid")
												{
														HAT.ID = int.Parse(SubNode.InnerText);
												}
												if(SubNode.Name == "area")
												{
														HAT.Area = SubNode.InnerText;
												}
												if(SubNode.Name == "position")
												{
														string[] XYZ = SubNode.InnerText.Split(new char[1]{','});
														HAT.Position = new Vector3(float.Parse(XYZ[0]), float.Parse(XYZ[1]), float.Parse(XYZ[2]));
												}
												if(SubNode.Name == "scale")
												{
														string[] XYZ = SubNode.InnerText.Split(new char[1]{','});
														HAT.Scaling = new Vector3(float.Parse(XYZ[0]), float.Parse(XYZ[1]), float.Parse(XYZ[2]));
												}
												if(SubNode.Name == "rotation")
												{
														string[] XYZ = SubNode.InnerText.Split(new char[1]{','});
														HAT.Rotation = new Quaternion(float.Parse(XYZ[0]), float.Parse(XYZ[1]), float.Parse(XYZ[2]), float.Parse(XYZ[3]));
												}
										}
								}
								if(Type.Value == "MEASUREMENT")
								{
										SharedVariable SV = G.AddComponent<SharedVariable>();
										SV.Name = Prop.Attributes.GetNamedItem("name").Value;
										foreach(XmlNode SubNode in Prop.ChildNodes)
										{
												if(SubNode.Name == "units")
												{
														// Units are appended to a {0} placeholder, e.g.
														// "kPa" gives "{0}kPa".
														SV.Format = "{0}"+SubNode.InnerText;
												}
												if(SubNode.Name == "measurement")
												{
														SV.Value = SubNode.InnerText;
												}
												if(SubNode.Name == "min" || SubNode.Name=="minimum")
												{
														SV.Minimum = float.Parse(SubNode.InnerText);
												}
												if(SubNode.Name == "max" || SubNode.Name=="maximum")
												{
														SV.Maximum = float.Parse(SubNode.InnerText);
												}
										}
								}
								if(Type.Value == "ISOPOINT")
								{
										IsolationPoint IP = G.AddComponent<IsolationPoint>();
										IP.Relationship = string.Empty;
										IP.Status = IsolationPoint.IsoStatus.Unknown;
								}
								if(Type.Value == "STATUS")
								{
										SharedVariable SV = G.AddComponent<SharedVariable>();
										SV.Name = Prop.Attributes.GetNamedItem("name").Value;
										string Format = "|0=Off|1=On";
										string On = string.Empty;
										string Off = string.Empty;
										foreach(XmlNode SubNode in Prop.ChildNodes)
										{
												if(SubNode.Name == "on")
												{
														On = SubNode.InnerText;
												}
												if(SubNode.Name =="off")
												{
														Off = SubNode.InnerText;
												}
												if(SubNode.Name == "state")
												{
														SV.Value = SubNode.InnerText;
												}
										}
										if(On != string.Empty && Off != string.Empty)
										{
												Format = "|0="+Off+"|1="+On;
										}
										SV.Format = Format;
										SV.Minimum = 0;
										SV.Maximum = 0;
								}
						}
				}
				bool HasRels = false;
				Temp = LoadingDoc.GetElementsByTagName("relationships")[0];
				foreach(XmlNode Child in Temp.ChildNodes)
				{
						HasRels = true;
						try{
						RelInfo RI = new RelInfo();
						// Direction "1" means the link runs from the target to this asset; any
						// other value means this asset to the target.
						if(Child.Attributes["direction"].Value == "1")
						{
								RI.from = int.Parse(Child.Attributes["target"].Value);
								RI.to = I.ARDIID;
								RI.type = int.Parse(Child.Attributes["id"].Value);
						}
						else
						{
								RI.to = int.Parse(Child.Attributes["target"].Value);
								RI.from = I.ARDIID;
								RI.type = int.Parse(Child.Attributes["id"].Value);
						}
						bool Found = false;
						// Both ends of a link usually list it, so a from, to and type triple is
						// stored only once.
						foreach(RelInfo CheckIt in Relations)
						{
								if(CheckIt.from == RI.from && CheckIt.to == RI.to && RI.type == CheckIt.type)
								{
										Found = true;
										break;
								}
						}
						if(!Found)
						{
								Relations.Add(RI);
						}
						}catch(Exception E)
						{
								Debug.LogError(E.Message);
						}
				}
				Temp = LoadingDoc.GetElementsByTagName("alerts")[0];
				// Each alert becomes a trigger property named "<alert>_Trigger", holding the
				// alert's status.
				foreach(XmlNode Child in Temp.ChildNodes)
				{
						try{
						SharedProperty A = G.AddComponent<SharedProperty>();
						A.Name = Child.Attributes["name"].Value+"_Trigger";
						A.Value = Child.Attributes["status"].Value;
						if(Mode == BuildMode.Interactive)
						{
								DigitalAlarmResponse DAR = G.AddComponent<DigitalAlarmResponse>();
								// The alarm watches the trigger through "<object name>.<property
								// name>", so renaming the object after this point breaks the link.
								DAR.Property = G.name+"."+A.Name;
								DAR.AlarmName = Child.Attributes["name"].Value;
								DAR.AlarmShader = DefaultAlarmShader;
								DAR.AlarmAnimation = DefaultAlarmAnimation;
								DAR.AlarmIf = 1f;
						}
						}catch(Exception E)
						{
								Debug.LogError(E.Message);
						}
				}
				// The related-objects action is offered only when the asset lists at least one
				// relationship.
				if(HasRels)
				{
					ShowRelated SR = G.AddComponent<ShowRelated>();
					SR.Name = "Show Related Objects";
				}
				ShowDashboard RO = G.AddComponent<ShowDashboard>();
				RO.ItemID = ID;
				RO.Name = "Show Dashboard";
				ObjectIndex OI = new ObjectIndex();
				OI.G = G;
				OI.ID = Index;
				Created.Add(OI);
				// Pairs the newest texture entry that has no object with this asset, as in
				// LoadBundleObject.
				if(TexDetail.Count>0 && TexDetail[TexDetail.Count-1].Ob==null)
				{
						// Texture Only Arrives after XML Model Return - This is safe bet for now
						TexDetail[TexDetail.Count-1].Ob = G;
				}
				Debug.Log("Complete!");
				// The queue head is removed only after the whole build, so an exception above
				// leaves the entry in place with Loading still set.
				ObjectsPresent.RemoveAt(0);
				if(ObjectsPresent.Count == 0)
				{
						Complete = true;
						Loadable = false;
				}
				Loading = false;
				DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
				if(DMB!=null)
				{
						DMB.ReloadObjectList();
				}
				return G;
		}

		/// <summary>
		/// Parses one asset's details, keeps the document in LoadingDoc for the model step, and
		/// reads its transform and skin. It then requests the model, or drops the entry when there
		/// is nothing to build.
		/// </summary>
		void LoadObjectDetails(string S)
		{
				// XML Based On Fixed Schema
				XmlDocument XDoc = new XmlDocument();
				try
				{
				XDoc.LoadXml(S);
				string PosString = string.Empty;
				string ModelString = string.Empty;
				LoadingDoc = XDoc;
				XmlNodeList Main = XDoc.GetElementsByTagName("id");
				string ID = Main[0].InnerText;
				Main = XDoc.GetElementsByTagName("properties");
				foreach(XmlNode Node in Main[0].ChildNodes)
				{
						XmlNode Type = Node.Attributes.GetNamedItem("type");
						if(Type!=null)
						{
								if(Type.Value == "LOCATION")
								{
										PosString = Node.InnerText;
										Debug.Log("Found Location: "+PosString);
										string[] Locations = PosString.Split(new char[1]{'|'});
										// Detailed form is "x,y,z|sx,sy,sz|qx,qy,qz,qw": position,
										// then scale, then a raw quaternion, e.g.
										// "1,0,2|1,1,1|0,0,0,1".
										if(Locations.Length>2)
										{
												Debug.Log("Detailed Location Found: "+PosString);
												// Detailed Location Description - Full Location, Facing & Scaling
												string P = Locations[0];
												string S2 = Locations[1];
												string F = Locations[2];
												string[] XYZ = P.Split(new char[1]{','});
												Location = new Vector3(float.Parse(XYZ[0]), float.Parse(XYZ[1]), float.Parse(XYZ[2]));
												XYZ = F.Split(new char[1]{','});
												Facing = new Quaternion(float.Parse(XYZ[0]), float.Parse(XYZ[1]), float.Parse(XYZ[2]), float.Parse(XYZ[3]));
												XYZ = S2.Split(new char[1]{','});
												Scaling = new Vector3(float.Parse(XYZ[0]), float.Parse(XYZ[1]), float.Parse(XYZ[2]));
										}
										else
										{
												// Short form is a plan position "x,y". Each part is
												// cut to five characters before parsing, e.g.
												// "12.34567" becomes 12.34, and the result sits at z
												// 0 with no rotation and unit scale.
												string[] XY = PosString.Split(new char[1]{','});
												if(XY.Length<2)
												{
														Debug.Log("Invalid Location "+PosString);
														Location = new Vector3(0,0,0);
														// Setting PosString keeps the entry buildable, so an
														// asset with a bad location is still placed at the
														// origin.
														PosString = "0,0,0";
												}
												else
												{
														if(XY[0].Length>5)
														{
																XY[0] = XY[0].Substring(0,5);
														}
														if(XY[1].Length>5)
														{
																XY[1] = XY[1].Substring(0,5);
														}
														Location = new Vector3(float.Parse(XY[0]), float.Parse(XY[1]), 0f);
												}
												Facing = Quaternion.identity;
												Scaling = new Vector3(1,1,1);
										}
								}
								if(Type.Value == "MODEL")
								{
										TextureDetail TD = new TextureDetail();
										foreach(XmlNode SubNode in Node)
										{
												if(SubNode.Name == "modelid")
												{
														ModelString = SubNode.InnerText;
														Debug.Log("Got A Model ID!");
												}
												if(SubNode.Name == "skinid")
												{
														try
														{
																TD.SkinNumber = int.Parse(SubNode.InnerText);
														}
														catch{}
												}
												if(SubNode.Name == "colour")
												{
														try
														{
															TD.Colour = HexToRGB(SubNode.InnerText.Substring(1).ToUpper());
														}
														catch{}
												}
										}
										// A skin number of 0 means no skin, so no texture entry is
										// queued and any colour given is ignored.
										if(TD.SkinNumber!=0)
										{
										TexDetail.Add(TD);
										}
								}
						}
				}
				// An asset without both a model and a location, or whose details do not parse, is
				// dropped from the queue without building, and the next one is requested.
				if(ModelString != string.Empty && PosString != string.Empty)
				{
						Debug.Log("Loading Object Model # "+ModelString+" For Object "+ID);
						GetObjectModel(int.Parse(ModelString));
				}
				else
				{
						ObjectsPresent.RemoveAt(0);
						Loading = false;
				}
				}
				catch(System.Exception E)
				{
						Debug.LogError(E.Message);
						ObjectsPresent.RemoveAt(0);
						Loading = false;
				}
				finally
				{}
		}
		#endregion

		void Update()
		{
				// Falls back to a second component's URL when the first gave an empty one.
				if(ServerName == string.Empty)
				{
						ServerName = DataCore.GetCore().GetComponent<ARCCCollaboration>().WebServerURL;
				}
				if(ServerName != string.Empty && !Initialised)
				{
						Load();
				}
				if(Loadable)
				{
						if(ObjectsPresent.Count == 0)
						{
								Loadable = false;
								Complete = true;
						}
						else if(!Loading)
						{
								Loading = true;
								// Only the head of the queue is requested; Loading stays true
								// until a completion path clears it, which keeps downloads
								// strictly one at a time.
								if(ObjectsPresent[0].Style == ObjectDetail.ObjectStyle.bound)
								{
										object[] para = new object[2];
										para[0] = ObjectsPresent[0].ID;
										para[1] = ObjectsPresent[0].Temporary;
										StartCoroutine(RequestObjectDetails(para));
								}
								else
								{
										object[] para = new object[1];
										para[0] = ObjectsPresent[0].ID;
										StartCoroutine(RequestObjectDetails(para));
								}
						}
				}
				// RelationshipsAdded is set before the call so this runs only once even if
				// Complete stays true.
				if(Complete && !RelationshipsAdded)
				{
						Debug.Log("Load Complete");
						RelationshipsAdded = true;
						AddRelationships();
				}
		}

		void AddRelationships()
		{
				RelationshipsAdded = true;
				RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
				// Converts each configured relationship type into the display form: DownName is
				// the forward label and UpName the backward one, and every type except "physical"
				// is drawn thin.
				RelDetail[] Details = new RelDetail[Relationships.Count];
				int Count = 0;
				foreach(RelationInfo RI in Relationships)
				{
						RelDetail Det = new RelDetail();
						Det.Name = RI.Name;
						Det.Forwards = RI.DownName;
						Det.ForwardsString = RI.DownName;
						Det.Backwards = RI.UpName;
						Det.BackwardsString = RI.UpName;
						Det.Colour = RI.Colour;
						if(RI.TypeName != "physical")
						{
								Det.Thin = true;
						}
						Details[Count] = Det;
						Count++;
				}
				RD.Relationships = Details;
				Debug.Log("There are "+Relations.Count+" Relationships To Be Added Across "+Created.Count+" Objects");
				foreach(RelInfo RI in Relations)
				{
						GameObject From = null;
						GameObject To = null;
						// Stops as soon as both ends are found. IDs that were never built leave an
						// end null and the link is skipped.
						foreach(ObjectIndex OI in Created)
						{
								if(OI.ID == RI.from)
								{
										From = OI.G;
								}
								if(OI.ID == RI.to)
								{
										To = OI.G;
								}
								if(From != null && To != null)
								{
										break;
								}
						}
						RelationInfo RelBase = null;
						foreach(RelationInfo RI2 in Relationships)
						{
								if(RI2.ID == RI.type)
								{
										RelBase = RI2;
										break;
								}
						}
						// Links of a type that is not among the configured relationship types are
						// skipped.
						if(RelBase == null)
						{
								continue;
						}
						Debug.Log("Relationship Type: "+RelBase.Name);
						if(From != null && To != null)
						{
								Debug.Log("Adding "+RelBase.Name+" Relationship Between "+RI.from+" and "+RI.to);
								// First Add To 'From'
								RelatedTo RT = From.AddComponent<RelatedTo>();
								RT.Target = To;
								RT.Relationship = RelBase.Name;
								RT.Forwards = false;
								// Then Add To 'To'
								RT = To.AddComponent<RelatedTo>();
								RT.Target = From;
								RT.Relationship = RelBase.Name;
								RT.Forwards = true;
								GameObject ToAnchor = null;
								GameObject FromAnchor = null;
								string[] RelationWords = RelBase.Name.ToUpper().Split(new char[1]{' '});
								ToAnchor = GetAnchor(To, true, RelBase.Name);
								FromAnchor = GetAnchor(From, false, RelBase.Name);
						}
						else
						{
								Debug.Log("Coundn't Find GameObjects For A Relationship Between "+RI.from+" and "+RI.to);
						}
				}
				InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
				if(IS != null)
				{
						IS.UpdateList();
				}
				SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
				if(SI != null)
				{
						SI.Reload();
				}
				DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
				if(DMB!=null)
				{
						// Reload Display Mode Choices To Include Objects
						DMB.ReloadObjectList();
				}
				// Live data polling resumes only now that every variable has been created and
				// registered.
				DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
				DSS.enabled = true;
				/// SearchIndex Refresh
				SearchIndex.Refresh();
				TextureLoading = true;
				// Textures come last because each entry's object is only known once its model has
				// been built.
				LoadTextures();
				IsLoading = false;
		}

		IEnumerator RequestSkinDiffuse(object[] para)
		{
				int ID = (int) para[0];
				GameObject G = (GameObject) para[1];
				Debug.Log("Loading Object Texture: http://"+ServerName+"/media/models/skins/diffuse/"+ID+".png");
				WWW www = new WWW("http://"+ServerName+"/media/models/skins/diffuse/"+ID+".png");
				yield return www;
				if(string.IsNullOrEmpty(www.error))
				{
					// A failed download leaves the material unchanged.
					G.GetComponent<Renderer>().material.SetTexture("_Diffuse", www.texture);
				}
		}

		IEnumerator RequestSkinSurface(object[] para)
		{
				int ID = (int) para[0];
				GameObject G = (GameObject) para[1];
				Debug.Log("Loading Object Texture: http://"+ServerName+"/media/models/skins/surface/"+ID+".png");
				WWW www = new WWW("http://"+ServerName+"/media/models/skins/surface/"+ID+".png");
				yield return www;
				if(string.IsNullOrEmpty(www.error))
				{
					G.GetComponent<Renderer>().material.SetTexture("_Specular", www.texture);
				}
		}

		/// <summary>
		/// An entry whose object was never set throws when used; the catch skips it and the
		/// remaining entries still load.
		/// </summary>
		void LoadTextures()
		{
				foreach(TextureDetail TD in TexDetail)
				{
						try{
						// The colour is set at once, and both skin images are then requested from
						// the skin number.
						TD.Ob.GetComponent<Renderer>().material.SetColor("_Colour", TD.Colour);
						object[] Para = new object[2];
						Para[0] = TD.SkinNumber;
						Para[1] = TD.Ob;
						StartCoroutine( RequestSkinDiffuse(Para));
						Para = new object[2];
						Para[0] = TD.SkinNumber;
						Para[1] = TD.Ob;
						StartCoroutine( RequestSkinSurface(Para));
						}catch{}
				}
		}
		
		/// <summary>
		/// Picks the child of To that best fits one end of a relationship. Key is the first word of
		/// the relationship name, and each child's name words mark it as an input (1) or an output
		/// (-1), with the last such word winning.
		/// </summary>
		GameObject GetAnchor(GameObject To, bool Forwards, string Relationship)
		{
				string Key = Relationship.ToUpper().Split(new char[1]{' '})[0]; // First Word Only - UP/DOWN
				GameObject Output = To;
				for(int I=0;I<To.transform.childCount;I++)
				{
						string Check = To.transform.GetChild(I).name.ToUpper();
						
						Debug.Log("  Searching "+Check+" For Correspondence With "+Relationship);
								string[] Parts = Check.Split(new char[1]{' '});
								int Matches = 0;
								foreach(string Part in Parts)
								{
										switch(Part)
										{
										case "IN":
												Matches = 1;
												break;
										case "INLET":
												Matches = 1;
												break;
										case "ENTRY":
												Matches = 1;
												break;
										case "SOURCE":
												Matches = 1;
												break;
										case "SUPPLY":
												Matches = 1;
												break;
										case "INPUT":
												Matches = 1;
												break;
										case "OUT":
												Matches = -1;
												break;
										case "OUTLET":
												Matches = -1;
												break;
										case "EXIT":
												Matches = -1;
												break;
										case "OUTPUT":
												Matches = -1;
												break;
										case "REGULATED":
												Matches = -1;
												break;
										}
								}
								if(Check.IndexOf(Key)!=-1)
								{
										// A child whose name contains the key and whose direction
										// fits is returned at once. For example, Forwards with a
										// child named "FEEDS INLET" and key "FEEDS" returns that
										// child.
										if((Forwards && Matches!=-1) || (!Forwards && Matches!=1))
										{
										return To.transform.GetChild(I).gameObject;
										}
								}
								// Otherwise the last child whose direction fits is remembered, and
								// To itself is returned when none fits.
								if((Forwards && Matches!=-1) || (!Forwards && Matches!=1))
								{
										Output = To.transform.GetChild(I).gameObject;
								}
				}
				return Output;
		}

		#region Loading State Classes

		/// <summary>
		/// Links a server asset ID to the object built for it.
		/// </summary>
		private class ObjectIndex
		{
				public int ID;
				public GameObject G;
		}
		
		private class RelationInfo
		{
				public int ID;
				public string Name;
				public string UpName;
				public string DownName;
				public string Passes;
				public string TypeName;
				/// <summary>
				/// Default red with zero alpha; LoadSysConfig sets the parsed colour or white.
				/// </summary>
				public Color Colour = new Color(1,0,0,0);
		}

		/// <summary>
		/// Remembers the first object built from a model, and whether it came from a bundle, so
		/// later copies are made the same way.
		/// </summary>
		private class ModelCacheDetail
		{
				public GameObject Model;
				public bool WasBundle;
				public ModelCacheDetail(GameObject G, bool Bundle)
				{
						Model = G;
						WasBundle = Bundle;
				}
		}

		/// <summary>
		/// One queue entry. Temporary is the object to replace or update, and bound entries point
		/// at an existing child of a built model.
		/// </summary>
		private class ObjectDetail
		{
				public string Name;
				public int ID;
				public int ModelID;
				public GameObject Temporary;
				public enum ObjectStyle { plain, assetbundle, bound};
				public ObjectStyle Style = ObjectStyle.plain;
		}
		
		/// <summary>
		/// One link between two asset IDs, where type is a relationship type ID from the
		/// configuration.
		/// </summary>
		private class RelInfo
		{
				public int from;
				public int to;
				public int type;
		}
		
		/// <summary>
		/// Skin number and colour for one asset, applied by LoadTextures once Ob is set.
		/// </summary>
		private class TextureDetail
		{
				public GameObject Ob;
				public int SkinNumber;
				public Color Colour;
		}
		
		public enum BuildMode {Interactive, Editing};

		#endregion
}
