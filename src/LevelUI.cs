/*
 * Slides a set of registered level objects between a shown and a hidden position, and keeps a
 * generated list of per-level solo and mute buttons in step with them. AddLevel records each
 * object with its starting local position. RefreshList runs whenever the panel opens or restores;
 * it clones the template buttons and links each level to its clones. The solo, mute, dock and
 * restore methods only set a state, stamp Timer with the current time and restyle the mute button,
 * and Update then animates every level whose Timer is not -1. RefreshList must run before those
 * methods, since they read each level's MuteButton.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelUI:UITransition
{
		public GameObject ScrollPanel;
		public GameObject MuteButton;
		public GameObject SoloButton;
		/// <summary>
		/// Direction of the hidden offset: with TotalTravel at 200, a fully hidden level sits 200
		/// units below its InitialPoint.
		/// </summary>
		public Vector3 MovementDir = new Vector3 (0, -1, 0);
		/// <summary>
		/// Per-level record. Timer is -1 when idle, otherwise the time its current slide began, and
		/// InitialPoint is the shown position. State defaults to inpos, so a newly added level
		/// counts as shown.
		/// </summary>
		public class LevelDetail
		{
			public string Name;
			public GameObject Obj;
			public float Timer = -1f;
			public StateName State;
			public Vector3 InitialPoint;
			public GameObject MuteButton;
			public GameObject SoloButton;
			public enum StateName{
					inpos,
					movingout,
					movingin,
					outpos,
			}

			public LevelDetail (string N, GameObject G)
			{
					Name = N;
					Obj = G;
					InitialPoint = G.transform.localPosition;
			}
		}

		/// <summary>
		/// Kept in AddLevel order, which is also the row order of the generated buttons.
		/// </summary>
		List<LevelDetail> LevelDict = new List<LevelDetail> ();
		public float TotalTravel = 200;

		public int LevelCount ()
		{
			return LevelDict.Count;
		}

		/// <summary>
		/// Panel size before any rows are added; it is captured on the first RefreshList that has
		/// levels, so later refreshes don't keep growing the panel.
		/// </summary>
		private Vector2 OriginalSize = Vector2.zero;
		public void AddLevel (GameObject G, string Name)
		{
			LevelDict.Add (new LevelDetail (Name, G));

		}

		/// <summary>
		/// The name "*" toggles everything: if any level is shown or moving in, all are docked,
		/// otherwise all are restored. For a real name, every other shown level slides out, the
		/// named one slides in if hidden, and Notify gets LevelSelected for the matching entry.
		/// </summary>
		public void SoloLevel (string LevelName)
		{
			if (LevelName == "*") {
				bool movingvisible = false;
				for (int i = 0; i < LevelDict.Count; i++) {
					if(LevelDict[i].State == LevelDetail.StateName.inpos || LevelDict[i].State == LevelDetail.StateName.movingin)
						movingvisible = true;
				}
				if(movingvisible)
					DockAll();
				else
					RestoreAll ();
				return;
			}
			// Stays false when nothing moved, that is, when the named level was already shown and
			// all others were already hidden.
			bool ShouldReturn = false;
			for (int i = 0; i < LevelDict.Count; i++) {
				if (LevelName != LevelDict [i].Name) {
						if (LevelDict [i].State == LevelDetail.StateName.movingin || LevelDict [i].State == LevelDetail.StateName.inpos) {
								LevelDict [i].Timer = Time.time;
								LevelDict [i].State = LevelDetail.StateName.movingout;
								var MuteText = LevelDict [i].MuteButton.GetComponentInChildren<Text> ();
								MuteText.text = ">";
								Image MIP = LevelDict [i].MuteButton.GetComponentInChildren<Image> ();
								MIP.color = new Color (1, 0.2f, 0.2f, 0.8f);
								ShouldReturn = true;
						}
				} else {
						if (LevelDict [i].State == LevelDetail.StateName.movingout || LevelDict [i].State == LevelDetail.StateName.outpos) {
								LevelDict [i].Timer = Time.time;
								LevelDict [i].State = LevelDetail.StateName.movingin;
								var MuteText = LevelDict [i].MuteButton.GetComponentInChildren<Text> ();
								MuteText.text = "<";
								Image MIP = LevelDict [i].MuteButton.GetComponentInChildren<Image> ();
								MIP.color = new Color (0f, 1f, 0f, 1f);
								ShouldReturn = true;
						}
						// Sent for each matching name whether or not it moved; Notify is cleared
						// after the loop, so it hears only this one call.
						if (Notify != null)
								Notify.SendMessage ("LevelSelected", LevelDict [i]);
				}
			}
			Notify = null;
			// Soloing the current solo level again brings every other level back in, undoing the
			// solo.
			if (!ShouldReturn) {
				//This is so we can reselect our current solo level
				for (int i = 0; i < LevelDict.Count; i++) {
					if (LevelName != LevelDict [i].Name) {
						LevelDict [i].Timer = Time.time;
						LevelDict [i].State = LevelDetail.StateName.movingin;
						var MuteText = LevelDict [i].MuteButton.GetComponentInChildren<Text> ();
						MuteText.text = "<";
						Image MIP = LevelDict [i].MuteButton.GetComponentInChildren<Image> ();
						MIP.color = new Color (0f, 1f, 0f, 1f);
					} 
				}
			}
		}

		/// <summary>
		/// Brings back every hidden or leaving level; levels already shown are skipped, so their
		/// animation doesn't restart.
		/// </summary>
		public void RestoreAll ()
		{
				for (int i = 0; i < LevelDict.Count; i++) {
						if (LevelDict [i].State == LevelDetail.StateName.movingout
								|| LevelDict [i].State == LevelDetail.StateName.outpos) {
								LevelDict [i].Timer = Time.time;
								LevelDict [i].State = LevelDetail.StateName.movingin;
								var MuteText = LevelDict [i].MuteButton.GetComponentInChildren<Text> ();
								MuteText.text = "<";
								Image MIP = LevelDict [i].MuteButton.GetComponentInChildren<Image> ();
								MIP.color = new Color (0f, 1f, 0f, 1f);
						}
				}
		}

		/// <summary>
		/// Mirror of RestoreAll: sends every shown or arriving level out and marks its mute button
		/// with &gt; in red.
		/// </summary>
		public void DockAll ()
		{
				for (int i = 0; i < LevelDict.Count; i++) {
						if (LevelDict [i].State == LevelDetail.StateName.movingin || LevelDict [i].State == LevelDetail.StateName.inpos) {
								LevelDict [i].Timer = Time.time;
								LevelDict [i].State = LevelDetail.StateName.movingout;
								var MuteText = LevelDict [i].MuteButton.GetComponentInChildren<Text> ();
								MuteText.text = ">";
								Image MIP = LevelDict [i].MuteButton.GetComponentInChildren<Image> ();
								MIP.color = new Color (1f, 0f, 0f, 1f);
						}
				}
		}

		/// <summary>
		/// Toggles one level by name. Timer is reset even when the level reverses mid-slide, so the
		/// new slide starts from its far end.
		/// </summary>
		public void MuteLevel (string LevelName)
		{
				for (int i = 0; i < LevelDict.Count; i++) {
						if (LevelName == LevelDict [i].Name) {
								LevelDict [i].Timer = Time.time;
								if (LevelDict [i].State == LevelDetail.StateName.movingout
										|| LevelDict [i].State == LevelDetail.StateName.outpos) {
										LevelDict [i].State = LevelDetail.StateName.movingin;
										var MuteText = LevelDict [i].MuteButton.GetComponentInChildren<Text> ();
										MuteText.text = "<";
										Image MIP = LevelDict [i].MuteButton.GetComponentInChildren<Image> ();
										MIP.color = new Color (0.2f, 1f, 0.2f, 0.8f);
								} else {
										LevelDict [i].State = LevelDetail.StateName.movingout;
										var MuteText = LevelDict [i].MuteButton.GetComponentInChildren<Text> ();
										MuteText.text = ">";
										Image MIP = LevelDict [i].MuteButton.GetComponentInChildren<Image> ();
										MIP.color = new Color (1f, 0f, 0f, 1f);
								}
						}
				}
				// Counts levels still shown or arriving; zero means this toggle just hid the last
				// visible one.
				int FinalCheck = 0;
				for (int i = 0; i < LevelDict.Count; i++) {
						if (LevelDict [i].State != LevelDetail.StateName.movingout
								&& LevelDict [i].State != LevelDetail.StateName.outpos)
								FinalCheck++;
				}
				// Rather than leave nothing on screen, every level is sent back in. The named
				// level's Timer is set 20 seconds in the past, so Update computes T = 1 - 20,
				// clamps it to 0 and snaps that level home in one frame while the others slide.
				if (FinalCheck == 0) {
						for (int i = 0; i < LevelDict.Count; i++) {
								LevelDict [i].Timer = Time.time;
								LevelDict [i].State = LevelDetail.StateName.movingin;
								var MuteText = LevelDict [i].MuteButton.GetComponentInChildren<Text> ();
								MuteText.text = "<";
								Image MIP = LevelDict [i].MuteButton.GetComponentInChildren<Image> ();
								MIP.color = new Color (0f, 1f, 0f, 1f);
								if (LevelName == LevelDict [i].Name)
										LevelDict [i].Timer = Time.time - 20f;
						}
				}
		}

		List<GameObject> DynamicButtons = new List<GameObject> ();
		/// <summary>
		/// Rebuilds the buttons from scratch. Earlier clones are destroyed, then each level gets a
		/// solo clone and a mute clone of the templates, placed 30 units lower per row (the third
		/// row sits at an offset of -60).
		/// </summary>
		public void RefreshList ()
		{
				foreach (GameObject G in DynamicButtons) {
						Destroy (G);
				}
				DynamicButtons.Clear ();
				int counter = 0;
				foreach (LevelDetail LD in LevelDict) {

						GameObject Solo = Instantiate (SoloButton.gameObject);
						// Passing false keeps the template's local layout values instead of
						// preserving its world position under the new parent.
						Solo.transform.SetParent (SoloButton.gameObject.transform.parent, false);
						Text T = Solo.transform.GetChild (0).GetComponent<Text> ();
						T.text = LD.Name;
						RectTransform RT = Solo.GetComponent<RectTransform> ();
						RT.anchoredPosition = SoloButton.GetComponent<RectTransform> ().anchoredPosition + new Vector2 (0, counter * -30);
						LevelUIButton LB = Solo.GetComponent<LevelUIButton> ();
						LB.LevelName = LD.Name;
						LD.SoloButton = Solo;
						DynamicButtons.Add (Solo);
						Solo.SetActive (true);
						Solo = Instantiate (MuteButton.gameObject);
						Solo.transform.SetParent (MuteButton.gameObject.transform.parent, false);
						RT = Solo.GetComponent<RectTransform> ();
						RT.anchoredPosition = MuteButton.GetComponent<RectTransform> ().anchoredPosition + new Vector2 (0, counter * -30);
						// Shown levels keep the template text; only hidden ones are switched to >.
						if (LD.State == LevelDetail.StateName.movingout || LD.State == LevelDetail.StateName.outpos) {
								T = Solo.transform.GetChild (0).GetComponent<Text> ();
								T.text = ">";
						}
						LB = Solo.GetComponent<LevelUIButton> ();
						LB.LevelName = LD.Name;
						LD.MuteButton = Solo;
						DynamicButtons.Add (Solo);
						Solo.SetActive (true);
						counter++;
				}
				// An extra All Levels row passes "*" to SoloLevel; its mute clone is created but
				// left inactive.
				if (counter > 0) {
					GameObject Solo = Instantiate (SoloButton.gameObject);
					Solo.transform.SetParent (SoloButton.gameObject.transform.parent, false);
					Text T = Solo.transform.GetChild (0).GetComponent<Text> ();
					T.text = "All Levels";
					RectTransform RT = Solo.GetComponent<RectTransform> ();
					RT.anchoredPosition = SoloButton.GetComponent<RectTransform> ().anchoredPosition + new Vector2 (0, counter * -30);
					LevelUIButton LB = Solo.GetComponent<LevelUIButton> ();
					LB.LevelName = "*";
					DynamicButtons.Add (Solo);
					Solo.SetActive (true);
					Solo = Instantiate (MuteButton.gameObject);
					Solo.transform.SetParent (MuteButton.gameObject.transform.parent, false);
					RT = Solo.GetComponent<RectTransform> ();
					RT.anchoredPosition = MuteButton.GetComponent<RectTransform> ().anchoredPosition + new Vector2 (0, counter * -30);
					LB = Solo.GetComponent<LevelUIButton> ();
					LB.LevelName = "*";
					DynamicButtons.Add (Solo);
					Solo.SetActive (false);
					counter++;
					RectTransform PanelRT = MuteButton.transform.parent.GetComponent<RectTransform> ();
					if (OriginalSize == Vector2.zero) {
							OriginalSize = PanelRT.sizeDelta;
					}
					// Height grows by one row per entry plus one spare: 3 levels bring counter to
					// 4, adding (4 + 1) * 30 = 150 to the original height.
					PanelRT.sizeDelta = new Vector2 (OriginalSize.x, OriginalSize.y + ((counter + 1) * 30));
				}
		}

		void Start ()
		{

		}

		/// <summary>
		/// The buttons are rebuilt before the base transition shows the panel.
		/// </summary>
		protected override void UIIn ()
		{
			RefreshList ();
			base.UIIn ();
		}

		protected override void UIRestore ()
		{
			RefreshList ();
			base.UIRestore ();
		}

	private VEMouseUI UI;
	Vector2 AnimDistance;
	Vector3 AnimFromPosition;
	Vector3 AnimToPosition;
	Quaternion AnimFromRotation;
	Quaternion AnimToRotation;
	private float AnimTiming = -1;

		Color BaseColor = Color.green;
		public bool Floorplans = false;
	[HideInInspector]
	public GameObject Notify;
		/// <summary>
		/// Animates each level with a running Timer. When moving out, T is the seconds elapsed; any
		/// other state uses 1 minus the elapsed time. T is clamped to 0..1, and Timer goes back to
		/// -1 once that end is reached, so each slide takes one second.
		/// </summary>
		void Update ()
		{
			UIUpdate ();
			for (int i = 0; i < LevelDict.Count; i++) {
					if (LevelDict [i].Timer > -1) {

							LevelDetail LD = LevelDict [i];

						float T = 0;
						if (LevelDict [i].State == LevelDetail.StateName.movingout) {
							T = (Time.time - LD.Timer);
							if (T > 1) {
								T = 1;
								LevelDict [i].Timer = -1;
							}
						} else {
							T = 1 - (Time.time - LD.Timer);
							if (T < 0) {
								T = 0;
								LevelDict [i].Timer = -1;
							}
						}
							// Eased offset: 0.5 s into moving out, T = 0.5 stays 0.5 after
							// SmoothStep, placing the object 100 units along MovementDir. With
							// Floorplans on, the mesh fades to transparent as it leaves.
							T = Mathf.SmoothStep (0, 1, T);
							LD.Obj.transform.localPosition = LD.InitialPoint + MovementDir * TotalTravel * T;
							if (Floorplans)
									LD.Obj.GetComponent<MeshRenderer> ().material.SetColor ("_Color", new Color (BaseColor.r, BaseColor.g, BaseColor.b, (1 - T)));
					}
			}
		}
}
