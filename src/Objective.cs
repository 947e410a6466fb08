/*
 * Shows a staged checklist on screen and highlights the scene objects of objectives that are still
 * to do. Each ObjectiveElement is bound to a shared property through InteractionSystem.Depend.
 * PropertyUpdated compares that property with the element's ConditionValue and walks the elements
 * stage by stage, where a stage is a run of neighbouring entries with the same Sequence. Pending
 * targets get an ObjectiveObject and optionally an Alerter, which are switched off once the
 * condition holds. A non-empty Heading enables the GUI and evaluation, and clearing it when
 * nothing is pending ends both.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

public class Objective : MonoBehaviour, ISharedPropertyUser
{
	public string Heading;
	public GUISkin Skin;
	public float DefaultScale = 0.2f;
	public ObjectiveElement[] Objectives;
	public Shader DefaultShader;
	public AnimationClip DefaultAnimation;
	public Color DefaultColour;
	/// <summary>
	/// Index of the last met objective with Lock set; later evaluations skip entries at or before
	/// it.
	/// </summary>
	private int LockedAt = -1;

	private void Start()
	{
		foreach (ObjectiveElement O in Objectives)
		{
			O.Prop = InteractionSystem.Depend(this.gameObject, this, O.ConditionProperty);
		}

		// PropertyUpdated starts a new stage at each change of Sequence between neighbours, so it
		// relies on the order this sort leaves.
		Array.Sort (Objectives);
		PropertyUpdated();
	}
	
	private void OnGUI()
	{
		if (Heading == string.Empty)
			return;

		if (Skin != null)
			GUI.skin = Skin;

		GUI.Box(new Rect(10, 20, 150, (Objectives.Length * 25) + 30), "");

		GUIStyle HeadingStyle = GUI.skin.GetStyle("Header");
		GUI.Label(new Rect(10, 10, 150, 30), Heading, HeadingStyle);

		float CurrentY = 40;

		GUIStyle IncompleteStyle = GUI.skin.GetStyle("Incomplete");
		GUIStyle CompleteStyle = GUI.skin.GetStyle("Complete");

		foreach (ObjectiveElement O in Objectives)
		{
			GUIStyle UseStyle = IncompleteStyle;
			// State true means the condition is not yet met, so those rows keep the Incomplete
			// style.
			if (!O.State)
				UseStyle = CompleteStyle;

			GUI.Label ( new Rect(15, CurrentY + 5, 140, 25), O.Name, UseStyle);
			CurrentY += 25;
		}
	}

	private bool PreviouslyActive;
	
	private void Update()
	{
		if (Heading != string.Empty)
		{
			// When Heading turns non-empty, as after ProcessXML, the list is sorted once and
			// evaluated.
			if (!PreviouslyActive)
			{
				PreviouslyActive = true;

				Array.Sort (Objectives);
				PropertyUpdated();
			}
		} else
			PreviouslyActive = false;
	}

	public void PropertyUpdated() 
	{
		if (Heading == string.Empty)
			return;

		int CurrentSequence = Objectives[0].Sequence;
		bool Updated = false;

		int StateIndex = -1;

		bool Finished = true;

		foreach (ObjectiveElement O in Objectives)
		{
			StateIndex++;

			if (LockedAt >= StateIndex)
				continue;

			if (O.Prop != null)
			{
				// On reaching the next stage the walk stops if the current stage still has pending
				// objectives, so later stages are not evaluated yet.
				if (O.Sequence != CurrentSequence)
				{
					if (Updated)
						break;

					CurrentSequence = O.Sequence;
				}

				if (O.Prop.Value != O.ConditionValue)
				{
					O.State = true;

					if (O.PreviousState != O.State)
					{
						Updated = true;

						// The first highlight of a target adds an ObjectiveObject with the default
						// shader, colour and scale. Its Alerter takes the Description, else the
						// Identity name, else the object name.
						ObjectiveObject OO = O.Target.GetComponent<ObjectiveObject>();



						if (OO == null)
						{
							OO = O.Target.AddComponent<ObjectiveObject>();
							OO.ReplacementShader = DefaultShader;
							OO.Colour = DefaultColour;
							OO.Scale = DefaultScale;
						}

						if (OO != null)
						{
							if (O.Label && OO.Alert == null)
							{
								OO.Alert = OO.gameObject.AddComponent<Alerter>();

								if (O.Description != string.Empty)
									OO.Alert.Name = O.Description;
								else
								{
									Identity II = OO.gameObject.GetComponent<Identity>();

									if (II != null)
										OO.Alert.Name = II.Name;
									else
										OO.Alert.Name = OO.name;
								}
							}

							OO.Active = true;

							if (OO.Alert != null)
								OO.Alert.State = Alerter.AlertState.Active;

							Updated = true;
						}

						O.PreviousState = O.State;
					} else
					{
						if (O.State)
							Updated = true;
					}

					Finished = false;
				}  else
				{
					if (O.Lock)
						LockedAt = StateIndex;

					O.State = false;

					if (O.PreviousState != O.State)
					{
						ObjectiveObject OO = O.Target.GetComponent<ObjectiveObject>();

						if (OO != null)
						{
							OO.Active = false;

							if (OO.Alert != null)
								OO.Alert.State = Alerter.AlertState.OK;
						}

						O.PreviousState = O.State;
					}
				}
			}
		}

		// While a stage is pending, every objective in a later stage is un-highlighted and marked
		// pending.
		if (Updated)
		{
			foreach (ObjectiveElement O in Objectives)
			{
				if (O.Sequence > CurrentSequence)
				{
					ObjectiveObject OO = O.Target.GetComponent<ObjectiveObject>();

					if (OO != null)
					{
						OO.Active = false;

						if (OO.Alert != null)
							OO.Alert.State = Alerter.AlertState.OK;
					}

					O.State = true;
				}
			}
		}

		// If no evaluated entry is pending, Heading is cleared, which hides the list and stops
		// further evaluation.
		if (Finished)
		{
			Heading = string.Empty;
		}
	}

	public void LoadObjectives(string File)
	{
		string DummyFile = "<objectives name=\"Open and Close\"><objective name=\"Open Door\" object=\"C2DoorA\" property=\"C2DoorA.Open\" value=\"1\" sequence=\"1\" interaction=\"Open Door\"/><objective name=\"Close Door\" object=\"C2DoorA\" property=\"C2DoorA.Open\" value=\"0\" sequence=\"2\" interaction=\"Close Door\"/></objectives>";

		ProcessXML(DummyFile);
	}

	void ProcessXML(string Content)
	{
		XmlDocument XMLDoc = new XmlDocument();
		XMLDoc.XmlResolver = null;
		XMLDoc.LoadXml(Content);

		List<ObjectiveElement> Elements = new List<ObjectiveElement>();

		XmlNodeList ObjectiveNodes = XMLDoc.GetElementsByTagName("objective");

		foreach(XmlNode Element in ObjectiveNodes)
		{
			ObjectiveElement Load = new ObjectiveElement();

			// A missing name, object, property or value attribute makes the indexer return null,
			// and this access throws.
			Load.Name = Element.Attributes["name"].Value;
			Load.Target = GameObject.Find(Element.Attributes["object"].Value);
			Load.ConditionProperty = Element.Attributes["property"].Value;
			Load.Prop = InteractionSystem.Depend(this.gameObject, this, Load.ConditionProperty);
			Load.ConditionValue = Element.Attributes["value"].Value;
			
			try
			{
				// Text that is not a number leaves Sequence at 0 through TryParse; the catch
				// covers a missing attribute.
				int.TryParse(Element.Attributes["sequence"].Value, out Load.Sequence);
			} catch
			{
				Load.Sequence = 0;
			}

			Load.State = false;
			
			Elements.Add(Load);
		}

		Objectives = Elements.ToArray();
		// If Heading was empty before, the next Update sorts the new list and evaluates it.
		Heading = XMLDoc.DocumentElement.Attributes["name"].Value;
	}
}
