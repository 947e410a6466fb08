using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A named text value on an object. Setting it tells every user that depends on it, enabled or
/// not; a user that throws does not stop the others, and a change made while the users are being
/// told is passed on once they are all done.
/// </summary>
public class SharedProperty : MonoBehaviour
{
	public string Name = string.Empty;
	public string Value = string.Empty;

	List<ISharedPropertyUser> Users = new List<ISharedPropertyUser>();
	bool Notifying = false;
	bool Pending = false;

	public void Set(string V, bool Notify)
	{
		Value = V;
		if (Notify)
			Notice();
	}

	public void SetValue(object V)
	{
		Set(V == null ? string.Empty : V.ToString(), true);
	}

	/// <summary>
	/// The value as a number; text that is not a number throws, or gives 0 when Safe.
	/// </summary>
	public float GetNumeric(bool Safe)
	{
		float F;
		if (float.TryParse(Value, out F))
			return F;
		if (Safe)
			return 0;
		throw new FormatException("Property " + Name + " is not numeric: '" + Value + "'");
	}

	/// <summary>
	/// Adds a user, once; it is not called back until the next change.
	/// </summary>
	public void Depend(GameObject Context, ISharedPropertyUser User)
	{
		if (!Users.Contains(User))
			Users.Add(User);
	}

	public void Unsubscribe(ISharedPropertyUser User)
	{
		Users.Remove(User);
	}

	void Notice()
	{
		if (Notifying)
		{
			Pending = true;
			return;
		}
		Notifying = true;
		// A change made by the users themselves is passed on again, at most 10 rounds.
		for (int Round = 0; Round == 0 || (Pending && Round < 10); Round++)
		{
			Pending = false;
			foreach (ISharedPropertyUser U in Users.ToArray())
			{
				// Users that have been destroyed are dropped.
				if (U is UnityEngine.Object && (UnityEngine.Object)U == null)
				{
					Users.Remove(U);
					continue;
				}
				try
				{
					U.PropertyUpdated();
				}
				catch (Exception E)
				{
					Debug.LogWarning("Property " + gameObject.name + "." + Name + ": " + E.Message);
				}
			}
		}
		Notifying = false;
	}
}
