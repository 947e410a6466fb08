/*
 * Fades scene objects in and out by swapping each material's shader for a transparent one and
 * animating the alpha of a named colour property over one second. FadeItem, UnFadeItem, AllBut and
 * Cancel only record targets and timestamps in FadedItem entries and queue their indices. Update
 * does the per-frame work: it eases alpha with SmoothStep and, once a second has passed, hides the
 * renderer and collider at 0 or restores the original shaders near 1. Exceptions is shared with
 * callers and spares objects from AllBut. Cancel, followed by Update, returns the scene to normal
 * and empties the tracked list.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

using Scripted;

public class FaderSystem : MonoBehaviour
{
	/// <summary>
	/// Tracked state for one object: Amount is the target alpha, Initial the alpha the current fade
	/// starts from, and Timestamp when that fade began. Shaders, InitialColours and AlphaColours
	/// run in parallel with one slot per material, holding the original shader, the colour read on
	/// first fade and the name of the colour property that carries alpha.
	/// </summary>
	private class FadedItem
	{
		public GameObject Obj;
		public float Amount = .1f;
		public float Initial = 1;
		public Shader[] Shaders;
		public Color[] InitialColours;
		public float Timestamp;
		public string[] AlphaColours;
		/// <summary>
		/// Marks a renderer that this system switched off, so Cancel turns back on only those.
		/// </summary>
		public bool RendererDisabled;
		public bool ObjectDisabled;
	}

	/// <summary>
	/// Replacements chosen by original shader name; a material whose shader matches none gets
	/// DefaultShader and DefaultAlphaColour instead.
	/// </summary>
	public ShaderSwapOld[] Swapping = new ShaderSwapOld[0];

	/// <summary>
	/// Objects AllBut leaves alone. FadeItem removes an object from this list when it starts
	/// tracking it, and Update clears the list once a cancel has finished.
	/// </summary>
	public List<GameObject> Exceptions = new List<GameObject>();
	/// <summary>
	/// Entries stay here after their fade ends, so later calls find and retarget the same object;
	/// Update removes them only when handling them throws or while cancelling.
	/// </summary>
	List<FadedItem> AllItems = new List<FadedItem>();
	/// <summary>
	/// Indices into AllItems of the entries still animating. Whenever an entry is removed from
	/// AllItems, every larger index here must be decremented to stay aligned, which each removal
	/// path in Update does.
	/// </summary>
	List<int> ActiveItems = new List<int>();
	/// <summary>
	/// Set whenever ActiveItems gains or loses an entry; Update uses it only to decide when to log
	/// the list.
	/// </summary>
	bool ActiveListChanged = false;

	/// <summary>
	/// Objects on this layer are skipped by AllBut.
	/// </summary>
	public int SafeLayer = 13;

	public Shader DefaultShader;
	public string DefaultAlphaColour;
	/// <summary>
	/// Target alpha for AllBut; the tag steps and the filters set it before calling AllBut.
	/// </summary>
	public float DefaultAlpha;

	/// <summary>
	/// While true, Update drops entries that finish at full alpha and clears Exceptions once none
	/// remain.
	/// </summary>
	public bool Cancelling = false;

	/// <summary>
	/// Remembers that AllBut turned off the main camera's skybox, so Cancel turns it back on.
	/// </summary>
	bool DisabledSkybox;

	// Use this for initialization
	void Start ()
	{
	}

	/// <summary>
	/// Adds G and every descendant that has a Renderer to Exceptions, walking the hierarchy depth
	/// first; unlike AddException it does not skip duplicates.
	/// </summary>
	public void ExceptAll(GameObject G)
	{
		if (G.GetComponent<Renderer>() != null)
		{
			Exceptions.Add(G);
		}


		for (int i = 0; i < G.transform.childCount; ++i)
		{
			ExceptAll(G.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Returns the Name of the nearest ancestor whose Identity is not Secondary, but only when G
	/// itself carries a Secondary Identity; otherwise the result is empty. For example, a child
	/// with a Secondary Identity under a parent whose Identity is primary and named Pump gives
	/// Pump.
	/// </summary>
	string GetPrimaryID(GameObject G)
	{
		Identity Ident = G.GetComponent<Identity>();
		GameObject go = G;

		if (Ident == null)
		{
			return string.Empty;
		}

		if (Ident.Secondary)
		{
			// The walk starts at G itself and stops at the first non-Secondary Identity; if none
			// exists, Ident ends as the topmost object's Identity, possibly null.
			for (Transform t = G.transform; t != null; t = t.parent)
			{
				Ident = t.gameObject.GetComponent<Identity>();
				if (Ident != null)
				{
					if (!Ident.Secondary)
					{
						break;
					}
				}
			}

			if (Ident != null)
			{
				if (!Ident.Secondary)
				{
					go = Ident.gameObject;
				}
			}
		}

		// go is still G when no primary ancestor was found.
		if (G == go)
		{
			return string.Empty;
		}

		return Ident.Name;

	}

	void Update()
	{
		if (ActiveListChanged)
		{
			Debug.Log("Fade List Change Detected @ " + Time.time);
			DebugList();
		}

		// The active list is logged every frame while fewer than 20 items are animating.
		if (ActiveItems.Count > 0)
		{
			if (ActiveItems.Count < 20)
			{
				DebugList();
			}
		}

		ActiveListChanged = false;
		// Walks backwards so that RemoveAt(i) on ActiveItems does not skip the next entry.
		for (int i = ActiveItems.Count - 1; i >= 0; --i)
		{
			FadedItem I = AllItems[ActiveItems[i]];

			// Seconds since this fade began; one second is the full fade length.
			float time = Time.time - I.Timestamp;

			// A finished fade is settled according to its target and then taken off the active
			// list.
			if (time >= 1)
			{
				// Fully faded out: the renderer and collider are switched off, so the object is
				// hidden and no longer hit.
				if (I.Amount == 0)
				{
					try
					{
						if (I.Obj.GetComponent<Renderer>() != null)
						{
							if (I.Obj.GetComponent<Renderer>().enabled)
							{
								I.Obj.GetComponent<Renderer>().enabled = false;
								I.RendererDisabled = true;
							}

							if (I.Obj.GetComponent<Collider>() != null)
							{
								I.Obj.GetComponent<Collider>().enabled = false;
							}
						}
					}
					catch
					{
						// If the object was destroyed, its entry leaves AllItems and every active
						// index above it shifts down by one.
						int Removed = ActiveItems[i];
						AllItems.RemoveAt(Removed);
						for (int j = 0; j < ActiveItems.Count; ++j)
						{
							if (ActiveItems[j] > Removed)
							{
								--ActiveItems[j];
							}
						}

						ActiveItems.RemoveAt(i);
						ActiveListChanged = true;
						continue;
					}
				}
				else if (I.Amount >= .98f)
				{
					// At or near full alpha the fade shaders are swapped back for the originals,
					// and each colour property gets its recorded value, undoing what FadeItem
					// changed.
					Debug.Log("Completing FadeIn For " + AllItems[ActiveItems[i]].Obj.name);
					try
					{
						if (I.Obj.GetComponent<Renderer>() != null)
						{

							for (int j = 0; j < I.Obj.GetComponent<Renderer>().materials.Length; ++j)
							{
								Debug.Log("   Restoring Original Shader " + I.Shaders[j].name);
								I.Obj.GetComponent<Renderer>().materials[j].shader = I.Shaders[j];
								I.Obj.GetComponent<Renderer>().materials[j].SetColor(I.AlphaColours[j], I.InitialColours[j]);
							}
						}
					}
					catch (Exception E)
					{
						Debug.LogWarning("Fade Restore Incomplete Due To Exception: " + E.Message);
						int Removed = ActiveItems[i];
						AllItems.RemoveAt(Removed);
						for (int j = 0; j < ActiveItems.Count; ++j)
						{
							if (ActiveItems[j] > Removed)
							{
								--ActiveItems[j];
							}
						}

						ActiveItems.RemoveAt(i);
						ActiveListChanged = true;
						continue;
					}
				}
				else
				{
					try
					{
						if (I.Obj.GetComponent<Renderer>() != null)
						{
							for (int j = 0; j < I.Obj.GetComponent<Renderer>().materials.Length; ++j)
							{
								// Any other target is held at that alpha; the colour is set to
								// white with that alpha, not to the recorded colour.
								I.Obj.GetComponent<Renderer>().materials[j].SetColor(I.AlphaColours[j], new Color(1f, 1f, 1f, I.Amount));
							}
						}
					}
					catch
					{
						int Removed = ActiveItems[i];
						AllItems.RemoveAt(Removed);
						for (int j = 0; j < ActiveItems.Count; ++j)
						{
							if (ActiveItems[j] > Removed)
							{
								--ActiveItems[j];
							}
						}

						ActiveItems.RemoveAt(i);
						ActiveListChanged = true;
						continue;
					}
				}

				// During a cancel, an entry that has reached 1 is also dropped from AllItems and
				// the rest are reindexed; the RemoveAt below then removes its active slot.
				if (Cancelling)
				{
					if (I.Amount == 1)
					{
						int Removed = ActiveItems[i];
						AllItems.RemoveAt(Removed);
						for (int j = 0; j < ActiveItems.Count; ++j)
						{
							if (ActiveItems[j] > Removed)
							{
								--ActiveItems[j];
							}
						}

					}

				}

				ActiveItems.RemoveAt(i);
				ActiveListChanged = true;
			}
			else
			{
				// SmoothStep eases from Initial to Amount with time as the 0 to 1 parameter:
				// Initial 1, Amount 0.1 and half a second in give 0.55.
				time = Mathf.SmoothStep(I.Initial, I.Amount, time);
				try
				{
					if (I.Obj.GetComponent<Renderer>() != null)
					{
						for (int j = 0, k = I.Obj.GetComponent<Renderer>().materials.Length; j < k; ++j)
						{
							I.Obj.GetComponent<Renderer>().materials[j].SetColor(I.AlphaColours[j], new Color(1f, 1f, 1f, time));
						}
					}
				}
				catch
				{
				}
			}
		}

		// A cancel is complete once every entry has been dropped, and the exception list is then
		// reset for the next AllBut.
		if (Cancelling)
		{
			if (AllItems.Count == 0)
			{
				Cancelling = false;
				Exceptions.Clear();
			}
		}

		if (ActiveListChanged)
		{
			Debug.Log("Active List Changed By Update Process...");
			ActiveListChanged = false;
			DebugList();
		}
	}

	/// <summary>
	/// Logs each active object by its primary Identity name plus object name, labelled as fading in
	/// when its target is 1 and fading out otherwise; entries that throw are left out.
	/// </summary>
	void DebugList()
	{
		StringBuilder SB = new StringBuilder();
		foreach (int I in ActiveItems)
		{
			try
			{
				Identity ii = AllItems[I].Obj.GetComponent<Identity>();
				String n = GetPrimaryID(AllItems[I].Obj) + " " + AllItems[I].Obj.name;
				SB.Append(n);
				if (AllItems[I].Amount == 1)
				{
					SB.Append(" is Fading In\r\n");
				}
				else
				{
					SB.Append(" is Fading Out\r\n");
				}
			}
			catch
			{
			}
		}

		Debug.LogWarning(SB.ToString());
	}

	/// <summary>
	/// Logs the name and target alpha of each active entry.
	/// </summary>
	void DebugMessage()
	{
		string S = "--------------------------------------\r\n";
		foreach (int I in ActiveItems)
		{
			S += AllItems[I].Obj.name + "=" + AllItems[I].Amount + "\r\n";
		}

		Debug.Log(S);
	}

	/// <summary>
	/// Brings G back to full alpha. A tracked object has its renderer, active state and collider
	/// turned back on and, unless it already targets 1, fades from its current target up to 1. An
	/// untracked object that was hidden is shown again and gets a new entry fading from 0 to 1. In
	/// both cases its children follow when Children is set.
	/// </summary>
	public void UnFadeItem(GameObject G, bool Children = true)
	{
		Debug.Log("UNFading " + G.name);
		for (int i = 0; i < AllItems.Count; ++i)
		{
			if (AllItems[i].Obj == G)
			{
				if (AllItems[i].Obj.GetComponent<Renderer>() != null)
				{
					AllItems[i].Obj.GetComponent<Renderer>().enabled = true;
				}

				if (!AllItems[i].Obj.active)
				{
					AllItems[i].Obj.active = true;
				}

				if (AllItems[i].Obj.GetComponent<Collider>() != null)
				{
					AllItems[i].Obj.GetComponent<Collider>().enabled = true;
				}

				// Initial takes the old target, not the live alpha, so a fade cut short restarts
				// from where it was heading.
				if (AllItems[i].Amount != 1.0f)
				{
					AllItems[i].Initial = AllItems[i].Amount;
					AllItems[i].Amount = 1;
					AllItems[i].Timestamp = Time.time;
					if (AllItems[i].Amount != AllItems[i].Initial && !ActiveItems.Contains(i))
					{
						ActiveItems.Add(i);
						ActiveListChanged = true;
					}
				}

				UnFadeChildren(G, Children);
				return;
			}
		}

		// Not In List So Check If Fully Invis...

		bool Parent = false;
		bool Changed = false;
		// R records that something had to be switched back on; Parent records that only the
		// renderer was off, and it is cleared again if the whole object was inactive.
		bool R = false;
		if (G.GetComponent<Renderer>() != null)
		{
			if(!G.GetComponent<Renderer>().enabled)
			{
				G.GetComponent<Renderer>().enabled = true;
				R = true;
				Parent = true;
			}
		}

		if (!G.activeSelf)
		{
			G.SetActive(true);
			R = true;
			Parent = false;
		}

		if (G.GetComponent<Collider>() != null)
		{
			G.GetComponent<Collider>().enabled = true;
		}

		// FadeItem appends the new entry for G alone, which is then patched to run from 0 up to 1;
		// the children are unfaded one by one below.
		int At = AllItems.Count;
		if (R)
		{
			FadeItem(G, 0f, false);
		}
		// FadeItem returns early for objects without a Renderer, so the count shows whether an
		// entry was really added; a new entry also takes G out of Exceptions.
		if (AllItems.Count > At)
		{
			AllItems[At].Amount = 1;
			AllItems[At].Initial = 0;
			AllItems[At].RendererDisabled = Parent;
			AllItems[At].ObjectDisabled = Changed;
		}
		UnFadeChildren(G, Children);
	}

	/// <summary>
	/// Unfades each direct child together with its own children, so the whole subtree is restored
	/// when Children is set.
	/// </summary>
	void UnFadeChildren(GameObject G, bool Children)
	{
		for (int j = 0; Children && j < G.transform.childCount; ++j)
		{
			UnFadeItem(G.transform.GetChild(j).gameObject, true);
		}
	}

	/// <summary>
	/// Keeps G from being faded by AllBut (once).
	/// </summary>
	public void AddException(GameObject G)
	{
		if (G != null && !Exceptions.Contains(G))
		{
			Exceptions.Add(G);
		}
	}

	/// <summary>
	/// AllBut, sparing also every descendant of the exceptions when ExceptChildren is set.
	/// </summary>
	public void AllBut(bool ExceptChildren)
	{
		// Exceptions is copied to an array because AddException adds to it during the loop;
		// GetComponentsInChildren(true) includes G itself and inactive descendants.
		if (ExceptChildren)
		{
			foreach (GameObject G in Exceptions.ToArray())
			{
				if (G == null)
				{
					continue;
				}
				foreach (Transform T in G.GetComponentsInChildren<Transform>(true))
				{
					AddException(T.gameObject);
				}
			}
		}
		AllBut();
	}

	/// <summary>
	/// Fades every object to DefaultAlpha except exceptions, SafeLayer members, lights and objects
	/// already tracked and not back at full. It also turns off the main camera's skybox.
	/// </summary>
	public void AllBut()
	{
		bool Add = false;

		if (AllItems.Count > 0)
		{
			Add = true;
		}

		UnityEngine.Object[] Ents = FindObjectsOfType(typeof(GameObject));
		foreach (GameObject G in Ents)
		{
			if (Exceptions.Contains(G))
			{
				continue;
			}

			if (G.layer == SafeLayer)
			{
				continue;
			}

			// An object that is already tracked and not back at 1 keeps its current fade instead
			// of being retargeted.
			if (Add)
			{
				bool E = false;
				foreach (FadedItem I in AllItems)
				{
					if (I.Obj == G && I.Amount != 1)
					{
						E = true;
						break;
					}
				}

				if (E)
				{
					continue;
				}
			}

			if (G.GetComponent<Light>() != null)
			{
				continue;
			}

			// Children is false because every object is visited on its own; objects without a
			// Renderer are skipped inside FadeItem.
			FadeItem(G, DefaultAlpha, false);
		}

		DisabledSkybox = false;
		Skybox s = Camera.main.GetComponent<Skybox>();
		if (s != null)
		{
			// Recorded so that Cancel turns back on only a skybox this call turned off.
			DisabledSkybox = true;
			s.enabled = false;
		}
	}

	/// <summary>
	/// Sends every tracked entry back toward alpha 1 from its current target and queues it. It
	/// re-enables the renderers and objects this system switched off, along with all colliders. It
	/// then restores the skybox and sets Cancelling, so Update removes each entry once it is
	/// restored and finally clears Exceptions.
	/// </summary>
	public void Cancel()
	{
		for (int i = 0; i < AllItems.Count; ++i)
		{
			try
			{
				// Setting Initial from the old target makes each fade run from there back up to 1,
				// for example from 0.05 to 1 over one second.
				AllItems[i].Initial = AllItems[i].Amount;
				AllItems[i].Amount = 1;
				AllItems[i].Timestamp = Time.time;

		if (AllItems[i].Obj.GetComponent<Renderer>() != null)
		{
		    if (AllItems[i].RendererDisabled)
		    {
			AllItems[i].Obj.GetComponent<Renderer>().enabled = true;
		    }
		}

		if (!AllItems[i].Obj.activeSelf)
		{
		    if (AllItems[i].ObjectDisabled)
		    {
			AllItems[i].Obj.SetActive(true);
		    }
		}

		if (AllItems[i].Obj.GetComponent<Collider>() != null)
		{
		    AllItems[i].Obj.GetComponent<Collider>().enabled = true;
		}
			}
			catch
			{
			}
			// A destroyed object throws above; it is queued all the same, so Update drops it.
			if (!ActiveItems.Contains(i))
				ActiveItems.Add(i);
			ActiveListChanged = true;
		}

		if (DisabledSkybox)
		{
			Skybox s = Camera.main.GetComponent<Skybox>();
			if (s != null)
			{
				s.enabled = true;
			}
			DisabledSkybox = false;
		}

		Cancelling = true;
	}

	/// <summary>
	/// Backdates every active fade by two seconds, so the next Update finds them past the
	/// one-second length and settles them at once.
	/// </summary>
	public void Commit()
	{
		foreach (int I in ActiveItems)
		{
			AllItems[I].Timestamp = Time.time - 2;
		}
	}

	/// <summary>
	/// Starts a one-second fade of G toward Amount. An object without a Renderer is ignored, and
	/// its children are not visited either. An entry already at 1 gets its fade shaders applied
	/// again before fading. An entry heading elsewhere is retargeted from its old Initial. An
	/// unknown object gets a new entry that records its shaders and colours.
	/// </summary>
	public void FadeItem(GameObject G, float Amount, bool Children = true)
	{
		Renderer R = G.GetComponent<Renderer>();

		if (R == null)
		{
			return;
		}

		// i follows the index of the current entry, which is what ActiveItems stores.
		int i = 0;
		foreach (FadedItem I in AllItems)
		{
			if (G == I.Obj)
			{
				// Update has restored the original shaders on an entry at 1, so the fade shaders
				// are put back, chosen by the recorded original name; Initial is not reset here.
				if (I.Amount == 1)
				{
					I.Timestamp = Time.time;
					I.Amount = Amount;

					if (!ActiveItems.Contains(i))
					{
						ActiveItems.Add(i);
						ActiveListChanged = true;
					}

					if (G.GetComponent<Renderer>() != null)
					{
						for (int j = 0; j < G.GetComponent<Renderer>().materials.Length; ++j)
						{
							bool ShaderReplace = false;
							foreach (ShaderSwapOld SS in Swapping)
							{
								if (I.Shaders[j].name == SS.OriginalShaderName)
								{
									G.GetComponent<Renderer>().materials[j].shader = SS.TargetShader;
									ShaderReplace = true;
									break;
								}

							}

							if (!ShaderReplace)
							{
								G.GetComponent<Renderer>().materials[j].shader = DefaultShader;
							}
						}

					}
				}
				else if (I.Amount != Amount)
				{
					// An entry at another alpha just gets the new target, and a renderer hidden at
					// 0 is shown again so the fade can be seen; a repeat of the same target
					// changes nothing.
					Renderer Rr = I.Obj.GetComponent<Renderer>();

					if (Rr != null)
					{
						if (!Rr.enabled)
						{
							Rr.enabled = true;
						}
					}

					I.Timestamp = Time.time;
					I.Amount = Amount;

					if (!ActiveItems.Contains(i))
					{
						ActiveItems.Add(i);
						ActiveListChanged = true;
					}
				}

				if (Children)
				{
					for (int j = 0, k = G.transform.childCount; j < k; ++j)
					{
						FadeItem(G.transform.GetChild(j).gameObject, Amount, Children);
					}
				}

				return;
			}

			++i;
		}

		// New entries start from full alpha unless the renderer was off, in which case the
		// renderer is switched on and the fade starts from 0.
		FadedItem NewFade = new FadedItem();
		NewFade.Obj = G;
		NewFade.Amount = Amount;
		NewFade.Timestamp = Time.time;
		NewFade.Initial = 1;

		if (G.GetComponent<Renderer>() != null)
		{
			if (!G.GetComponent<Renderer>().enabled)
			{
				NewFade.Initial = 0;
				G.GetComponent<Renderer>().enabled = true;
			}

			NewFade.Shaders = new Shader[G.GetComponent<Renderer>().materials.Length];
			NewFade.InitialColours = new Color[G.GetComponent<Renderer>().materials.Length];
			NewFade.AlphaColours = new string[G.GetComponent<Renderer>().materials.Length];

			for (int j = 0; j < G.GetComponent<Renderer>().materials.Length; ++j)
			{
				// The original shader is saved before replacement so that Update can restore it.
				NewFade.Shaders[j] = G.GetComponent<Renderer>().materials[j].shader;

				bool ShaderReplace = false;
				foreach (ShaderSwapOld SS in Swapping)
				{
					if (NewFade.Shaders[j].name == SS.OriginalShaderName)
					{
						G.GetComponent<Renderer>().materials[j].shader = SS.TargetShader;
						NewFade.AlphaColours[j] = SS.AlphaColour;
						// The initial colour is read after the swap, from the property the
						// replacement shader uses for alpha.
						NewFade.InitialColours[j] = G.GetComponent<Renderer>().materials[j].GetColor(NewFade.AlphaColours[j]);
						ShaderReplace = true;
						break;
					}

				}

				if (!ShaderReplace)
				{
					G.GetComponent<Renderer>().materials[j].shader = DefaultShader;
					NewFade.AlphaColours[j] = DefaultAlphaColour;
					NewFade.InitialColours[j] = G.GetComponent<Renderer>().materials[j].GetColor(NewFade.AlphaColours[j]);

				}

			}
		}

		AllItems.Add(NewFade);
		ActiveItems.Add(AllItems.Count - 1);
		ActiveListChanged = true;

		if (Children)
		{
			for (int j = 0, k = G.transform.childCount; j < k; ++j)
			{
				FadeItem(G.transform.GetChild(j).gameObject, Amount, Children);
			}
		}

		// Once an object is tracked, AllBut no longer spares it; only the first matching exception
		// is removed.
		for (int i2 = 0; i2 < Exceptions.Count; ++i2)
		{
			if (Exceptions[i2] == G)
			{
				Exceptions.RemoveAt(i2);
				break;
			}
		}
	}
}
