/*
 * Loads a 3D model and its textures from a web server and shows the model under Base. ChangeModel
 * discards the current model, advances the ModelRequest counter and starts a coroutine that
 * fetches /api/getobjmodel. LoadObject parses the reply into a GameObject, gives it AssetMaterial,
 * scales and recentres it, and tells the page ModelLoaded. ChangeSkin downloads diffuse and
 * surface PNGs onto the model's MeshRenderers, and ChangeColour sets its "_Paint" colour from a
 * hex string. Every URL is built from ServerName, so SetServerName must run before any request.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class WebComms : MonoBehaviour
{

    public Material AssetMaterial;

    public string   DefaultModel = "5";
    public string   DefaultSkin = "20";
    public string   DefaultColour = "#2222EE";

    private string ServerName;

    public Transform Base;
    public GameObject Placeholder;

    private GameObject G;

    /// <summary>
    /// Incremented by each ChangeModel. A model request remembers the value it started with, and
    /// its reply is dropped if the counter has moved on since.
    /// </summary>
    private int ModelRequest;

    private Quaternion FromRot;
    private Quaternion ToRot;

    /// <summary>
    /// A value of -1 means no camera blend is running; any other value makes Update blend the main
    /// camera from FromRot to ToRot.
    /// </summary>
    private float CameraFocusTime = -1.0f;

    public void Start()
    {
        // In the editor, a default server and model are loaded straight away. Elsewhere no model
        // is requested here and the page is sent ModelLoaded.
        if(Application.isEditor)
        {
            SetServerName("localhost/s/ds");
            ChangeModel(DefaultModel);
        }
        else
        { 
            Application.ExternalCall("ModelLoaded");
        }
    }

    public void SetServerName( string S )
    {
        this.ServerName = S;
    }

    private IEnumerator RequestObjectModel(object[] para)
    {
        string ID = (string)para[0];
        // Captured before the download, so the check afterwards can tell whether ChangeModel ran
        // in the meantime.
        int Request = this.ModelRequest;
        Debug.Log("Loading Object : http://" + this.ServerName + "/api/getobjmodel?id=" + ID );
        WWW www = new WWW("http://" + this.ServerName + "/api/getobjmodel?id=" + ID);

        yield return www;

        Debug.Log("Returned!");
        // A failed, empty or superseded reply is not parsed.
        if (Request != this.ModelRequest || !string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text))
        {
            yield break;
        }
        this.LoadObject(www.text);
    }

    private IEnumerator RequestSkinDiffuse(object[] para)
    {
        string ID = (string)para[0];
        Debug.Log("Loading Object Texture: http://" + this.ServerName + "/media/models/skins/diffuse/" + ID + ".png");
        WWW www = new WWW("http://" + this.ServerName + "/media/models/skins/diffuse/" + ID + ".png");

        yield return www;

        // The texture goes onto every MeshRenderer under the current model, so a model must be
        // loaded when the download finishes. A failed download leaves the textures unchanged.
        if (string.IsNullOrEmpty(www.error))
        {
            MeshRenderer[] Rens = this.G.GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer R in Rens)
            {

                R.material.SetTexture("_MainTex", www.texture);

            }
        }
    }

    private IEnumerator RequestSkinSurface(object[] para)
    {
        // Works like RequestSkinDiffuse, but downloads from the surface folder and writes the
        // "_Surfacing" slot.
        string ID = (string)para[0];
        Debug.Log("Loading Object Texture: http://" + this.ServerName + "/media/models/skins/surface/" + ID + ".png");
        WWW www = new WWW("http://" + this.ServerName + "/media/models/skins/surface/" + ID + ".png");

        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            MeshRenderer[] Rens = this.G.GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer R in Rens)
            {
                R.material.SetTexture("_Surfacing", www.texture);
            }
        }
    }

    private void LoadObject(string S)
    {
        Debug.Log("Loading Object from OBJ Model File...");
        Debug.Log(S);

        // A leading ';' selects the FBX text parser, anything else the OBJ parser.
        if (S[0] == ';')
        {
            this.G = FBXCreator.CreateFromText(S, false);
        }
        else
        {
            this.G = OBJCreator.CreateFromText(S, "AssetInfo", false);
        }

        MeshRenderer[] Rens = this.G.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer R in Rens)
        {
            // Each renderer gets AssetMaterial. The later SetColor and SetTexture calls go through
            // R.material, which Unity gives each renderer as its own instance.
            R.material = this.AssetMaterial;
        }

        this.G.transform.parent = this.Base.transform;
        this.G.transform.localPosition = Vector3.zero;

        float S1 = 1.0f;

        // The largest bounds axis of the root renderer is scaled to 10 units: bounds of 2 x 5 x 1
        // give Size 5 and a scale of 2. The root object therefore needs a Renderer.
        float Size = this.G.GetComponent<Renderer>().bounds.size.x;

        if (this.G.GetComponent<Renderer>().bounds.size.y > Size)
        {
            Size = this.G.GetComponent<Renderer>().bounds.size.y;
        }

        if (this.G.GetComponent<Renderer>().bounds.size.z > Size)
        {
            Size = this.G.GetComponent<Renderer>().bounds.size.z;
        }

        S1 = 10.0f / Size;

        this.G.transform.localScale = new Vector3(S1, S1, S1);

        this.G.transform.rotation = Quaternion.identity;

        foreach (MeshRenderer R in Rens)
        {
            // The default paint is green; in the editor, ChangeColour below replaces it with
            // DefaultColour.
            R.material.SetColor("_Paint", new Color(0.0f, 1.0f, 0.0f));
        }

        this.Placeholder.SetActive(false);

        if(Application.isEditor)
        {
            ChangeSkin(DefaultSkin);
            ChangeColour(DefaultColour);
        }
        
        Bounds B = Rens[0].bounds;

        // Subtracting the first renderer's world bounds centre from the position moves that centre
        // to the world origin; a centre at (3, 1, 0) shifts the model by (-3, -1, 0).
        this.G.transform.position =
            this.G.transform.position - B.center;

        Application.ExternalCall("ModelLoaded");
        CameraFocus();
    }

    private void CameraFocus()
    {
    }

    public void ChangeModel(string ID)
    {

        if (this.G != null)
        {
            UnityEngine.Object.Destroy(this.G);
            this.G = null;
        }
        this.ModelRequest++;

        // "-1" shows Placeholder instead of sending a request. The counter has still been
        // advanced, so any request already running is dropped.
        if (ID == "-1")
        {
            this.Placeholder.SetActive(true);
            return;
        }

        StartCoroutine(this.RequestObjectModel(new object[1] { ID}));
    }

     public void ChangeSkin( string S )
    {
        Debug.Log("Loading Skin!");
        StartCoroutine(this.RequestSkinDiffuse(new object[1] { S }));
        StartCoroutine(this.RequestSkinSurface(new object[1] { S }));
    }

     public void ChangeColour( string S )
    {
        string TmpS = S;

        // The leading '#' is optional, but S must be non-empty and the remaining text must have at
        // least six characters.
        if (S[0] == '#')
        {
            TmpS = S.Substring(1);
        }

        // Upper-casing lets lower-case digits match the cases in HexToInt.
        Color C = HexToRGB(TmpS.ToUpper());

        foreach (MeshRenderer R in this.G.GetComponentsInChildren<MeshRenderer>())
            R.material.SetColor("_Paint", C);
    }

     public string GetConnections()
    {
        string S = string.Empty;

        return S;
    }

    private string GetHex( int val )
    {
        string Base = "0123456789ABCDEF";

        // val must be between 0 and 15; any other value falls outside the digit string and throws.
        string Value = string.Empty + Base[val];

        return Value;
    }

    private int HexToInt(char hex)
    {
        switch(hex)
        {
            case '0': return 0;
            case '1': return 1;
            case '2': return 2;
            case '3': return 3;
            case '4': return 4;
            case '5': return 5;
            case '6': return 6;
            case '7': return 7;
            case '8': return 8;
            case '9': return 9;
            case 'A': return 10;
            case 'B': return 11;
            case 'C': return 12;
            case 'D': return 13;
            case 'E': return 14;
            case 'F': return 15;
            // Any character other than 0-9 or A-F reads as 0.
            default: return 0;
        }
    }

    private Color HexToRGB(string color)
    {
        // Each channel is two digits, high digit first, divided by 255. For "2222EE", R = 2*16+2 =
        // 34, about 0.133, and B = 14*16+14 = 238, about 0.933. Alpha is always 1.
        float R = ((HexToInt(color[1]) + (HexToInt(color[0]) * 16))) / 255.0f;
        float G = ((HexToInt(color[3]) + (HexToInt(color[2]) * 16))) / 255.0f;
        float B = ((HexToInt(color[5]) + (HexToInt(color[4]) * 16))) / 255.0f;

        Color C = new Color();

        C.r = R;
        C.g = G;
        C.b = B;
        C.a = 1.0f;

        return C;
    }

    private void Update()
    {
        if( CameraFocusTime != -1.0f )
        {
            // Elapsed rises from 0 to 1 over the second before CameraFocusTime and is eased by
            // SmoothStep. With CameraFocusTime 10 and Time.time 9.5, it is 0.5.
            float Elapsed = 1.0f - (CameraFocusTime - Time.time);

            // Elapsed is negative while Time.time is more than one second before CameraFocusTime.
            // In that case the camera is set straight to ToRot and the timer is cleared.
            if( Elapsed < 0 )
            {
                Camera.main.transform.localRotation = ToRot;
                CameraFocusTime = -1.0f;
            }
            else
            {
                Camera.main.transform.localRotation = Quaternion.Slerp(FromRot, ToRot, Mathf.SmoothStep(0.0f, 1.0f, Elapsed));
            }
        }
    }

}
