using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An action an asset offers, listed by name in its panel. It is ready when every condition holds:
/// the shared property named by Variable has the value Value.
/// </summary>
public abstract class Interaction : MonoBehaviour
{
	[Serializable]
	public class Condition
	{
		public string Variable;
		public string Value;
		[HideInInspector]
		public SharedProperty Prop;
	}

	public string Name = string.Empty;
	public List<Condition> Conditions = new List<Condition>();
	// Set by the interaction itself while it is still playing out.
	[HideInInspector]
	public bool Running;

	public abstract void Interact(Interactor I);

	public virtual bool isReady()
	{
		foreach (Condition C in Conditions)
		{
			if (C.Prop == null)
				C.Prop = InteractionSystem.GetProp(C.Variable);
			if (C.Prop == null || C.Prop.Value != C.Value)
				return false;
		}
		return true;
	}
}
