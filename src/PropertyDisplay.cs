/*
 * Keeps per-scene visibility switches for indicators, decorations, property rings and alarms, and
 * the list of objects each switch controls. Objects join through RegisterAs, which finds or adds
 * this component on the DataCore object. ToggleVisionOption flips one switch and shows, hides or
 * enables the matching registered objects. The ring switch is also saved in PlayerPrefs under a
 * key derived from the server's web address, and Init reads it back. Digital entries describe
 * two-state properties and fetch their textures from the server lazily, on first read.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PropertyDisplay : MonoBehaviour {


	public UIToggleVision RingToggle;
	public enum VisionOption
	{
		indicators,
		decorations,
		rings,
		alarms,
	}

	public class Digital
	{	
		/// <summary>
		/// Read by RingThing.AddDigital: 0 adds only the off ring, 1 only the on ring, 2 both, and
		/// any negative value none.
		/// </summary>
		public int RingMode = 0;
		/// <summary>
		/// Ring tints used while the matching texture has not loaded yet.
		/// </summary>
		public Color Zero = new Color(0.9f, 0.1f, 0.1f, 0.8f);
		public Color One = new Color(0.1f, 0.9f, 0.1f, 0.8f);
		public int ID;
		
		/// <summary>
		/// Guard flags so each texture getter starts its download coroutine at most once, even
		/// while the result is still null.
		/// </summary>
		bool WaitingForTextureLoadZero = false;
		bool WaitingForTextureLoadOne = false;
		private Texture2D	m_TextureZero = null;
		public Texture2D	TextureZero
		{
			get
			{
				// Returns null until the download finishes, so callers must read the property
				// again later; if the download fails the field stays null and the flag stays set,
				// so no new request is made.
				if(m_TextureZero == null) //See if it's been loaded or not
				{
					if(!WaitingForTextureLoadZero) //Nope, We've not even asked for it yet so do that
					{
						WaitingForTextureLoadZero = true;
						PropertyDisplay SP = DataCore.GetCore().GetComponent<PropertyDisplay>();
						// Digital is a plain class and cannot run coroutines itself, so the
						// PropertyDisplay on the DataCore object hosts the download.
						SP.StartCoroutine(LoadTextureZero(this));
					}
				}
				return m_TextureZero;
				
			}
		}
		
		private Texture2D	m_TextureOne = null;
		public Texture2D	TextureOne
		{
			get
			{
				if(m_TextureOne == null)//Same again
				{
					if(!WaitingForTextureLoadOne)
					{
						WaitingForTextureLoadOne = true;
						PropertyDisplay SP = DataCore.GetCore().GetComponent<PropertyDisplay>();
						SP.StartCoroutine(LoadTextureOne(this));
					}
				}
					return m_TextureOne;
				
			}
		}
		
		/// <summary>
		/// Requests the texture for this property ID and value 0 from the server's web address and
		/// stores it only when the request reports no error; errors are logged.
		/// </summary>
		public IEnumerator LoadTextureZero(Digital T)
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			Debug.Log("Fetching http://" + Srv.WebServerURL + "/tools/digitaltexture/gettexture?property=" + T.ID + "&value=0");
			WWW www = new WWW("http://" + Srv.WebServerURL + "/tools/digitaltexture/gettexture?property=" + T.ID + "&value=0");
			
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				T.m_TextureZero = www.texture;
			}
			else
			{
				Debug.LogError("Texture Load Error: " + www.error);
			}
			
		}
		
		public IEnumerator LoadTextureOne(Digital T)
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			WWW www = new WWW("http://" + Srv.WebServerURL + "/tools/digitaltexture/gettexture?property=" + T.ID + "&value=1");
			
			yield return www;

			T.m_TextureOne = www.texture;
			
		}
	}
	
	public class Analogue
	{
		public string Name;
		public enum AStyle
		{
			normal,
			flow,
			level,
		}
		public Color Colour;
		public AStyle Style = AStyle.normal;
		public int ID;
	}


	[HideInInspector]
	public List<RegisteredAsset> Registrations = new List<RegisteredAsset>();
	public List<Digital> Digitals = new List<Digital>();

	public class RegisteredAsset
	{
		public GameObject GO;
		public VisionOption VO;
	}

	public List<Analogue> Analogues = new List<Analogue>();

	public bool IndicatorsOn = true;
	public bool DecorationsOn = true;
	public bool RingsOn = true;
	public bool AlarmsOn = true;


	/// <summary>
	/// Shared instance used by the static RegisterAs; Start replaces it with the live component.
	/// </summary>
	public static PropertyDisplay Instance = null;
	/// <summary>
	/// Each GameObject is registered once; a repeat call with the same object returns early and
	/// keeps its first VisionOption.
	/// </summary>
	public static void RegisterAs(GameObject GO, VisionOption VO)
	{
		if(Instance == null)
		{
			Instance = DataCore.GetCore().GetComponent<PropertyDisplay>();
			
			// If the DataCore object has no PropertyDisplay yet, one is added so registrations
			// always have an owner.
			if(Instance == null)
				Instance = DataCore.GetCore().AddComponent<PropertyDisplay>();
		}

		foreach(RegisteredAsset A in Instance.Registrations)
		{
			if(A.GO == GO)
				return;
		}

		RegisteredAsset RA = new RegisteredAsset();
		RA.GO = GO;
		RA.VO = VO;
		Instance.Registrations.Add(RA);
		// Rings registered after a toggle follow the setting the button shows.
		if(VO == VisionOption.rings)
			GO.GetComponent<RingThing>().enabled = Instance.RingsOn;
	}

	public void Start()
	{
		// The toggle buttons reach the display through Instance, which was set only by RegisterAs.
		Instance = this;
		Init();
	}
	
	/// <summary>
	/// Resets all four switches to on, then restores only the ring switch from PlayerPrefs.
	/// </summary>
	public void Init()
	{

		RingsOn = true;
		IndicatorsOn = true;
		DecorationsOn = true;
		AlarmsOn = true;
		
		if(RingToggle != null) {
			try
			{
				RingToggle.SetState(true);
			}
			catch
			{}
		}

		// The key drops dots, backslashes and every "http" from the web address and appends
		// "RingsEnabled"; for example "a.b\c" gives "abcRingsEnabled". ToggleVisionOption builds
		// it the same way so the saved choice is found again.
		string WeURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		WeURL = WeURL.Replace(".", string.Empty);
		WeURL = WeURL.Replace("\\", string.Empty);
		WeURL = WeURL.Replace("http", string.Empty);
		// A missing key defaults to 1, so rings start enabled and only a stored 0 turns them off.
		int val = PlayerPrefs.GetInt(WeURL +"RingsEnabled", 1);
		
		if(val == 0)
		{
			RingsOn = false;
			if(RingToggle != null) {			
				RingToggle.SetState(false);
			}
		}
	}

	/// <summary>
	/// Returns the new state of the flipped switch; a value outside the enum changes nothing and
	/// returns false.
	/// </summary>
	public bool ToggleVisionOption(VisionOption VO)
	{
		bool IsOn = false;
		// Objects of an environment since rebuilt are gone.
		Registrations.RemoveAll(RA => RA.GO == null);
		switch(VO)
		{
		case VisionOption.alarms :
			// Alarms have no registered objects to update, so only the flag flips.
			AlarmsOn = !AlarmsOn;
			return AlarmsOn;

		case VisionOption.decorations :
			DecorationsOn = !DecorationsOn;
			foreach(RegisteredAsset RA in Registrations)
			{
				if(RA.VO == VisionOption.decorations)
				{
 					RA.GO.SetActive(DecorationsOn);
				}
			}
			return DecorationsOn;

		case VisionOption.indicators :
			IndicatorsOn = !IndicatorsOn;
			foreach(RegisteredAsset RA in Registrations)
			{
				if(RA.VO == VisionOption.indicators)
					RA.GO.SetActive(IndicatorsOn);
			}
			return IndicatorsOn;

		case VisionOption.rings :

			RingsOn = !RingsOn;
			foreach(RegisteredAsset RA in Registrations)
			{
				// Rings are not deactivated; their RingThing is disabled instead, whose OnDisable
				// destroys the ring objects and whose OnEnable rebuilds them.
				if(RA.VO == VisionOption.rings)
					RA.GO.GetComponent<RingThing>().enabled = RingsOn;
			}
			// Same key derivation as Init, so the next Init reads back this choice.
			string WeURL = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
			WeURL = WeURL.Replace(".", string.Empty);
			WeURL = WeURL.Replace("\\", string.Empty);
			WeURL = WeURL.Replace("http", string.Empty);
			int val = 1;
			if(!RingsOn)
				val = 0;
			PlayerPrefs.SetInt(WeURL +"RingsEnabled", val);
			return RingsOn;

		}
		return false;
	}
}
