using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The registry of shared properties, on the core object. A path is "Object name.Property name";
/// a path without an object names a property on the asking object or one of its parents, and
/// "../" starts from the parent.
/// </summary>
public class InteractionSystem : MonoBehaviour
{
	public List<SharedProperty> Properties = new List<SharedProperty>();
	/// <summary>
	/// Set to 0 by history playback when it takes the properties over.
	/// </summary>
	public int Preload;

	int ListedFrame = -1;

	/// <summary>
	/// Adds every shared property in the scene that is not listed yet; properties on objects that
	/// have since been deactivated stay listed.
	/// </summary>
	public void UpdateList()
	{
		Properties.RemoveAll(P => P == null);
		foreach (SharedProperty P in FindObjectsOfType<SharedProperty>())
		{
			if (!Properties.Contains(P))
				Properties.Add(P);
		}
		ListedFrame = Time.frameCount;
	}

	public void UpdateListUnder(GameObject Root)
	{
		foreach (SharedProperty P in Root.GetComponentsInChildren<SharedProperty>(true))
		{
			if (!Properties.Contains(P))
				Properties.Add(P);
		}
	}

	static InteractionSystem Get()
	{
		GameObject Core = DataCore.GetCore();
		InteractionSystem IS = Core.GetComponent<InteractionSystem>();
		if (IS == null)
			IS = Core.AddComponent<InteractionSystem>();
		return IS;
	}

	/// <summary>
	/// Finds a path, rescanning the scene at most once a frame when it is not listed.
	/// </summary>
	SharedProperty Find(GameObject Context, string Path)
	{
		if (string.IsNullOrEmpty(Path))
			return null;
		while (Path.StartsWith("../"))
		{
			Path = Path.Substring(3);
			if (Context != null)
				Context = Context.transform.parent == null ? null : Context.transform.parent.gameObject;
		}
		SharedProperty Found = Lookup(Context, Path);
		if (Found == null && ListedFrame != Time.frameCount)
		{
			UpdateList();
			Found = Lookup(Context, Path);
		}
		return Found;
	}

	/// <summary>
	/// Tries each dot from the right as the split between object and property name (object names
	/// may hold dots), then the whole path as a property of the context or its parents. Among
	/// objects of the same name the context and its parents come first.
	/// </summary>
	SharedProperty Lookup(GameObject Context, string Path)
	{
		for (int Dot = Path.LastIndexOf('.'); Dot > 0; Dot = Path.LastIndexOf('.', Dot - 1))
		{
			string Obj = Path.Substring(0, Dot);
			string Name = Path.Substring(Dot + 1);
			SharedProperty Any = null;
			foreach (SharedProperty P in Properties)
			{
				if (P == null || P.Name != Name || P.gameObject.name != Obj)
					continue;
				if (IsAbove(P.gameObject, Context))
					return P;
				if (Any == null)
					Any = P;
			}
			if (Any != null)
				return Any;
		}
		foreach (SharedProperty P in Properties)
		{
			if (P != null && P.Name == Path && IsAbove(P.gameObject, Context))
				return P;
		}
		return null;
	}

	static bool IsAbove(GameObject G, GameObject Context)
	{
		for (Transform T = Context == null ? null : Context.transform; T != null; T = T.parent)
		{
			if (T.gameObject == G)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Finds the property and adds the user to it; null when the path is not found yet.
	/// </summary>
	public static SharedProperty Depend(GameObject Context, ISharedPropertyUser User, string Path)
	{
		SharedProperty P = Get().Find(Context, Path);
		if (P != null)
			P.Depend(Context, User);
		return P;
	}

	/// <summary>
	/// Finds the property to write; a missing one is made on the named object, or on the context
	/// when no such object exists.
	/// </summary>
	public static SharedProperty Connect(GameObject Context, string Path)
	{
		InteractionSystem IS = Get();
		SharedProperty P = IS.Find(Context, Path);
		if (P != null)
			return P;
		int Dot = Path.LastIndexOf('.');
		GameObject Owner = Dot > 0 ? GameObject.Find(Path.Substring(0, Dot)) : null;
		P = (Owner != null ? Owner : Context).AddComponent<SharedVariable>();
		P.Name = Owner != null ? Path.Substring(Dot + 1) : Path;
		IS.Properties.Add(P);
		return P;
	}

	public static SharedProperty GetProp(string Path)
	{
		return Get().Find(null, Path);
	}

	/// <summary>
	/// Null for a path that is not found.
	/// </summary>
	public static string GetValue(string Path)
	{
		SharedProperty P = GetProp(Path);
		return P == null ? null : P.Value;
	}

	public static void SetValue(string Path, string Value)
	{
		SharedProperty P = GetProp(Path);
		if (P != null)
			P.Set(Value, true);
	}
}
