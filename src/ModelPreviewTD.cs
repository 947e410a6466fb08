/*
 * Lets the user pick a model file and two PNG textures through a FileBrowser drawn in OnGUI, then
 * builds the model under this object and applies the textures and the picker's colour. LoadModel,
 * LoadDiffuse and LoadSurface each start a new browser and record in Action which loader the
 * chosen file goes to. OnGUI runs that loader once the browser reports a result. Update polls the
 * ColorPicker and copies a changed colour to the model's root material. FileInformation and
 * DirectoryInformation pair a file or folder with a GUIContent holding its name and optional icon,
 * so it can be drawn as an IMGUI button or label.
 */
using UnityEngine;
using System;
using System.IO;


public class FileInformation
{
	public System.IO.FileInfo fi;
	public GUIContent gc;

	public FileInformation(FileInfo f){fi=f;gc=new GUIContent(fi.Name);}
	public FileInformation(FileInfo f,Texture2D img){fi=f;gc=new GUIContent(fi.Name,img);}
	public bool button(){return GUILayout.Button(gc);}
	public void label(){GUILayout.Label(gc);}
	public bool button(GUIStyle gs){return GUILayout.Button(gc,gs);}
	public void label(GUIStyle gs){GUILayout.Label(gc,gs);}
}

public class DirectoryInformation
{
	public System.IO.DirectoryInfo di;
	public GUIContent gc;
	
	public DirectoryInformation(DirectoryInfo d){di=d;gc=new GUIContent(d.Name);}
	public DirectoryInformation(DirectoryInfo d,Texture2D img){di=d;gc=new GUIContent(d.Name,img);}
	public bool button(){return GUILayout.Button(gc);}
	public void label(){GUILayout.Label(gc);}
	public bool button(GUIStyle gs){return GUILayout.Button(gc,gs);}
	public void label(GUIStyle gs){GUILayout.Label(gc,gs);}
}

public class ModelPreviewTD : MonoBehaviour
{
	public Material AssetMaterial;
	public string ModelName = string.Empty;
	public string DiffuseName = string.Empty;
	public string SurfaceName = string.Empty;
	public ColorPicker CP;
	
	/// <summary>
	/// While this is true, OnGUI draws FB on every GUI pass, so FB must be assigned whenever
	/// Browsing is set.
	/// </summary>
	private bool Browsing = false;
	private FileBrowser FB;
	/// <summary>
	/// Selects the loader for the chosen file: 0 is the model, 1 the diffuse texture, 2 the surface
	/// texture.
	/// </summary>
	private int Action = 0;
	private GameObject G;
	/// <summary>
	/// Starts equal to the colour set in Start, so Update does nothing until the picker moves away
	/// from white.
	/// </summary>
	private Color LastCol = new Color(1,1,1,1);
	
	
	private void Start()
	{
		CP.CurrentColor = new Color(1,1,1,1);
		LoadModel();
		Action = 0;
	}
	
	public void ChangeColor()
	{
		G.GetComponent<MeshRenderer>().material.SetColor("_Paint",CP.CurrentColor);
	}	
	
	public void LoadModel()
	{
		Browsing=true;
		Debug.Log("Trying To Display UI");
		FB = new FileBrowser();
		FB.extensions.Add(".fbx");
		FB.extensions.Add(".obj");
		Action = 0;
	}
	
	public void LoadDiffuse()
	{
		Browsing=true;
		FB = new FileBrowser();
		
		FB.extensions.Add(".png");
		Action = 1;
	}
	
	public void LoadSurface()
	{
		Browsing=true;
		FB = new FileBrowser();

		FB.extensions.Add(".png");
		Action = 2;
	}
	
	public void ReloadTextures()
	{
		LoadS();
		LoadD();
	}
	
	public void OnGUI()
	{
		if(Browsing)
		{
			// Once draw returns true, a null outputFile ends browsing without loading anything.
			// Otherwise the path is stored in the field for the current Action and then loaded.
			if(FB.draw())
			{
				if(FB.outputFile==null)
				{
					Debug.Log("Cancel hit");
					Browsing = false;	
				}
				else
				{
					Debug.Log("Ouput File = \""+FB.outputFile.ToString()+"\"");
					string FNAME = FB.outputFile.ToString();
					if(Action==0)
					{
						ModelName=FNAME;
						LoadM();
					}
					if(Action==1)
					{
						DiffuseName=FNAME;
						LoadD();
					}
					if(Action==2)
					{
						SurfaceName=FNAME;
						LoadS();
					}
					Browsing = false;
				}
			}
		}
	}
	

	
	
	private void LoadM()
	{
		StreamReader r = File.OpenText(ModelName);
		string Asset = r.ReadToEnd();
		r.Close();
		
		if(G!=null)
		{
			// The previous model is destroyed before the new one is built.
			Destroy(G);
		}
		// Text whose first character is ';' is built by FBXCreator and anything else by
		// OBJCreator; the file extension is not consulted here.
		if(Asset[0]==';')
		{
			G = FBXCreator.CreateFromText(Asset,false);
		}
		else
		{
			G = OBJCreator.CreateFromText(Asset,"ModelSample",false);
		}

		Renderer[] Renders = G.GetComponentsInChildren<Renderer>();
		foreach(Renderer R in Renders)
		{
			R.material = AssetMaterial;
		}

		G.transform.parent = gameObject.transform;
		G.transform.localPosition = Vector3.zero;


		float ScaleFactor = 1.0f;
		float Maxed       = G.GetComponent<Renderer>().bounds.size.x;
		
		if( G.GetComponent<Renderer>().bounds.size.y > Maxed )
		{ Maxed = G.GetComponent<Renderer>().bounds.size.y; }
		
		if( G.GetComponent<Renderer>().bounds.size.z > Maxed )
		{ Maxed = G.GetComponent<Renderer>().bounds.size.z; }
		
		// Only the root renderer's bounds decide the factor, so the root's longest side becomes 10
		// units.
		ScaleFactor = 10.0f / Maxed;

		G.transform.localScale = new Vector3(ScaleFactor,ScaleFactor,ScaleFactor);
		G.transform.rotation = Quaternion.identity;


		foreach(Renderer R in Renders)
		{
			// Every renderer is painted green here. The colour stays until the picker's colour
			// differs from LastCol, and Update then repaints only the root renderer's material.
			R.material.SetColor("_Paint",new Color(0.0f,1.0f,0.0f,1));
		}

		// Subtracting the bounds centre of the first renderer found moves that centre to the world
		// origin.
		Bounds BTR = Renders[0].bounds;
		G.transform.position = G.transform.position - (BTR.center);
		
	}
	
	private void LoadD()
	{
		long Size = 1024;
		Size = new System.IO.FileInfo(DiffuseName).Length;

		byte[] BIN = new byte[Size];
		FileStream fs = System.IO.File.OpenRead(DiffuseName);
		fs.Read(BIN,0,(int)(Size));
		fs.Close();

		// The 2 x 2 size is only a starting size, because LoadImage resizes the texture to the
		// decoded image. Repeat wrapping makes UVs outside 0..1 tile.
		Texture2D Tex = new Texture2D(2,2);
		Tex.LoadImage(BIN);
		Tex.wrapMode = TextureWrapMode.Repeat;

		// With no model loaded the texture is discarded, but DiffuseName is kept, so
		// ReloadTextures can apply it after a model exists.
		if(G==null) return;
		MeshRenderer[] Meshes = G.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer MR in Meshes)
		{
			MR.material.SetTexture("_MainTex",Tex);
		}
	}
	
	private void LoadS()
	{
		
		long Size = 1024;
		Size = new System.IO.FileInfo(SurfaceName).Length;

		byte[] BIN = new byte[Size];
		FileStream fs = System.IO.File.OpenRead(SurfaceName);
		fs.Read(BIN,0,(int)(Size));
		fs.Close();

		Texture2D Tex = new Texture2D(2,2);
		Tex.LoadImage(BIN);
		Tex.wrapMode = TextureWrapMode.Repeat;

		if(G==null) return;
		MeshRenderer[] Meshes = G.GetComponentsInChildren<MeshRenderer>();
		foreach(MeshRenderer MR in Meshes)
		{
			// Same steps as LoadD, but the texture goes to the "_Surfacing" property of every
			// MeshRenderer under the model.
			MR.material.SetTexture("_Surfacing",Tex);
		}
	}
	
	private void Update()
	{
		// Comparing against LastCol applies the colour once per change rather than on every frame.
		if(CP.CurrentColor!=LastCol)
		{
			LastCol=CP.CurrentColor;
			if(G!=null)
			{
				G.GetComponent<MeshRenderer>().material.SetColor("_Paint",CP.CurrentColor);
			}
		}
	}
}
