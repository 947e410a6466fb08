/*
 * Builds the display-mode panel's button list from the core DisplayModeBase and applies the user's
 * pick back to it. Only modes whose names appear in the builder's present properties get a button.
 * Sub-modes collapse into one button named after their parent. Picking one with several present
 * sub-types and none given opens a popup, and HandleMe finishes the popup choice. Holding Shift
 * compares against a mode instead of switching to it. The list is rebuilt whenever the panel opens
 * or is restored.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class VisionModeUI : UITransition {

	public GameObject VMButton = null;
	public GameObject StyleSegment = null;
	public GameObject StyleButton = null;

	public GameObject ModeList;
	public GameObject ButtonList;
	public Image ModeButton;
	public Image ButtonButton;

	public OptimisedEnvBuild Builder = null;

	/// <summary>
	/// One flag per DisplayModes entry, by index, filled by IsPresent; RefreshList and
	/// SelectDisplayMode index it alongside DisplayModes, so IsPresent must have run against the
	/// current array.
	/// </summary>
	bool[] PresentMap;
	public PopupListMenu PopupUI;

	/// <summary>
	/// Any string other than "modes" shows the button list; the active tab's image is opaque and
	/// the other is at quarter alpha.
	/// </summary>
	public void ChangeMode(string s)
	{
		if(s == "modes")
		{
			ModeList.SetActive(true);
			ButtonList.SetActive(false);
			ModeButton.color = new Color(1, 1, 1, 1);
			ButtonButton.color = new Color(1, 1, 1, 0.25f);
		}
		else
		{
			ModeList.SetActive(false);
			ButtonList.SetActive(true);
			ModeButton.color = new Color(1, 1, 1, 0.25f);
			ButtonButton.color = new Color(1, 1, 1, 1);
		}
	}

	public void IsPresent()
	{
		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

		PresentMap = new bool[DMB.DisplayModes.Length];

		for (int i = 0; i < DMB.DisplayModes.Length; i++)
		{
			string DMBP = DMB.DisplayModes[i].Name;
			// A present sub-mode also marks its parent entry, but the search covers only earlier
			// indices, so a parent listed after its sub-modes stays unmarked.
			if (Builder.PropertiesPresent.Contains(DMBP))
			{
				string X = DMB.DisplayModes[i].SubModeOf;
				if (X != string.Empty)
				{
					for (int v = (i - 1); v >= 0; v--)
					{
						if (DMB.DisplayModes[v].Name == X)
						{
							PresentMap[v] = true;
						}
					}
				}
				PresentMap[i] = true;
			}
		}
	}

	/// <summary>
	/// Mode name kept between opening the sub-type popup and HandleMe receiving the pick.
	/// </summary>
	string ChosenMode = string.Empty;

	public void RefreshList()
	{
		IsPresent();

		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		
		
		// EraseList runs only when the container holds more than two children; it keeps the
		// template and any children named Style, ModeButton or Overview.
		if (VMButton.transform.parent.childCount > 2)
		{
			EraseList();
		}
		
		List<string> SearchedMV = new List<string>();
		float Pos = 2.0f;
		int It = -1;
		foreach (DisplayModeInfo DMI in DMB.DisplayModes)
		{
			It++;
			string Nm = DMI.Name;
			// Siblings share one button labelled with the parent name: the first present sibling
			// adds the parent to SearchedMV and later ones are skipped, while the button's VMName
			// stays that first sibling's full name.
			if (DMI.SubModeOf != string.Empty)
			{
				if (SearchedMV.Contains(DMI.SubModeOf))
					continue;
				if(PresentMap[It])
					SearchedMV.Add(DMI.SubModeOf);
				Nm = DMI.SubModeOf;
			}

			if (!PresentMap[It])
				continue;

			GameObject BTN = (GameObject)Instantiate(VMButton);
			BTN.transform.SetParent(VMButton.transform.parent, false);
			
			RectTransform RT = BTN.GetComponent<RectTransform>();
			
			Text T = RT.transform.GetChild(0).gameObject.GetComponent<Text>();
			T.text = Nm;
			
			UIVMButton UII = BTN.GetComponent<UIVMButton>();
			UII.VMName = DMI.Name;
			BTN.SetActive(true);

			if(DMB.ModeName == DMI.Name)
			{
				Image i = BTN.GetComponent<Image>();
				i.color = new Color(0.8f, 0.8f, 0.0f, 1.0f);
			}
			
			// Each button sits Pos × 35 units below the template; the first sits 70 below, since
			// Pos starts at 2.
			if(Pos != 0)
				BTN.transform.localPosition = new Vector3(0, -Pos * 35, 0) + BTN.transform.localPosition;
			
			Pos++;
		}
		
		// Grows the scroll content once more than two buttons exist, then scrolls to the top; five
		// buttons leave Pos at 7, giving a height of 3 × 46 = 138.
		if(Pos > 4.0f)
		{
			RectTransform RT = VMButton.transform.parent.gameObject.GetComponent<RectTransform>();
			RT.sizeDelta = new Vector2(0, (Pos - 4) * 46);
			
			ScrollRect SR = VMButton.transform.parent.parent.GetComponent<ScrollRect>();
			SR.verticalNormalizedPosition = 1.0f;
		}
	}
	
	void EraseStyleSegment()
	{
		int c = StyleButton.transform.parent.childCount;
		// Destroy takes effect after the frame's update, so child indices stay valid through the
		// loop; the template and children named StyleButton or Style survive.
		for (int i = 0; i < c; i++)
		{
			GameObject GX = StyleButton.transform.parent.GetChild(i).gameObject;
			
			if (GX == StyleButton)
				continue;
			if (GX.name == "StyleButton")
				continue;
			if (GX.name == "Style")
				continue;
			
			GameObject.Destroy(GX);
		}
	}
	void EraseList()
	{
		int c = VMButton.transform.parent.childCount;
		for (int i = 0; i < c; i++)
		{
			GameObject GX = VMButton.transform.parent.GetChild(i).gameObject;
			
			if (GX == VMButton)
				continue;
			if (GX.name == "Style")
				continue;
			if (GX.name == "ModeButton")
				continue;
			if (GX.name == "Overview")
				continue;
			GameObject.Destroy(GX);
		}
	}

	public void SelectDisplayMode(string Mode, string SubType, GameObject Gx)
	{
		Debug.Log("Switching Mode: '" + Mode + "' / '" + SubType + "'");

		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

		if (Mode == string.Empty)
		{
			StyleSegment.SetActive(false);
			DMB.ModeName = string.Empty;
			DMB.SubModeName = string.Empty;
			transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
			return;
		}
		if (Mode == "Overview")
		{
			DMB.ModeName = Mode;
			DMB.SubModeName = SubType;
			transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
			return;
		}

		int Posn = 35;
		foreach (DisplayModeInfo DMI in DMB.DisplayModes)
		{
			if (DMI.Name == Mode)
			{

				// Collects the sub-type names of present siblings; "Temp - High" under "Temp"
				// gives Substring(6) = " High", trimmed to "High". A SubType equal to one of these
				// resolves Mode to that sibling's full name.
				if (DMI.SubModeOf != string.Empty)
				{
					List<string> SearchedMV = new List<string>();

					int Idx = -1;
					foreach (DisplayModeInfo XDMI in DMB.DisplayModes)
					{
						Idx++;
						if (!PresentMap[Idx])
							continue;

						if (XDMI.SubModeOf == DMI.SubModeOf)
						{
							string ChopDown = XDMI.Name.Substring((XDMI.SubModeOf.Length + 2)).Trim();
							
							if (SubType == ChopDown)
							{
								Mode = XDMI.Name;
							}
							SearchedMV.Add(ChopDown);
						}
					}

					// With several sub-types and none given, the popup lists "All" and then each
					// sub-type; HandleMe applies the pick later.
					if (SearchedMV.Count > 1)
					{
						if (SubType == string.Empty)
						{
							PopupUI.gameObject.SetActive(true);
							PopupUI.Items = new List<string>();
							PopupUI.Items.Add("All");
							foreach (string S in SearchedMV)
							{
								PopupUI.Items.Add(S);
							}
							PopupUI.ClickHandler = HandleMe;
							ChosenMode = DMI.Name;
							PopupUI.PopupAt(0, 0, PopupListMenu.AppearOnSide.right, Gx, "Select A Sub-Type");
						}
						else
						{
							if (SubType == "None")
								SubType = string.Empty;

							// With Shift held, calls CompareAgainst with the resolved mode name
							// and returns before ModeName and SubModeName are set.
							if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
							{
								string Prevz = Mode;
								if (SubType != string.Empty)
								{
									Mode = Mode + " - " + SubType;
								}

								DMB.CompareAgainst(Prevz);
								return;
							}

							DMB.ModeName = Mode;
							DMB.SubModeName = SubType;
							transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
							Debug.Log("Working On Mode: '" + DMB.ModeName + "' / '" + DMB.SubModeName + "'");
							return;
						}
					}
					else
					{
						if (SubType == "None")
							SubType = string.Empty;

						if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
						{
							string Prevz = Mode;
							if (SubType != string.Empty)
							{
								Mode = Mode + " - " + SubType;
							}

							DMB.CompareAgainst(Prevz);
							return;
						}
						DMB.ModeName = Mode;
						DMB.SubModeName = SubType;
						transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
						return;
					}
				}
				else
				{
					if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					{
						string Prevz = Mode;
						if (SubType != string.Empty)
						{
							Mode = Mode + " - " + SubType;
						}

						DMB.CompareAgainst(Prevz);
						return;
					}
					DMB.ModeName = Mode;
					DMB.SubModeName = SubType;
					transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
					return;
				}
			}
			Posn += 35;
		}
	}
	public void HandleMe(int i, string code)
	{
		// A cancelled popup applies nothing, but the panel set is still toggled.
		if (code != "!CANCEL!")
		{
			DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

			string SubType = code;
			if (SubType == "None")
				SubType = string.Empty;

			foreach (DisplayModeInfo DMI in DMB.DisplayModes)
			{
				if (DMI.Name == ChosenMode)
				{
					if (DMI.SubModeOf != string.Empty)
					{
						foreach (DisplayModeInfo XDMI in DMB.DisplayModes)
						{
							if (XDMI.SubModeOf == DMI.SubModeOf)
							{
								string ChopDown = XDMI.Name.Substring((XDMI.SubModeOf.Length + 2)).Trim();
								
								// A code that matches no sibling's sub-type, as "All" does unless
								// a sibling carries that name, leaves ChosenMode as stored and is
								// still written as the sub-mode name.
								if (code == ChopDown)
								{
									ChosenMode = XDMI.Name;
								}
							}
						}
					}
				}
			}

			DMB.ModeName = ChosenMode;
			DMB.SubModeName = SubType;
			Debug.Log("Working On Mode: '" + DMB.ModeName + "' / '" + DMB.SubModeName + "'");
		}
		transform.parent.gameObject.GetComponent<ToggleSet>().ToggleTo("Display Mode");
	}

	protected override void UIIn()
	{
		// Rebuilds the list before the open animation, so it reflects the builder's current
		// properties.
		RefreshList();
		base.UIIn();
	}
	protected override void UIRestore()
	{
		RefreshList();
		base.UIRestore();
	}
}
