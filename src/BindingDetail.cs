using UnityEngine;
using System;

/// <summary>
/// A live binding: follows IncomingProperty and writes what it makes of the value into the field
/// or property ComponentProperty of Comp, through BindingReflectionOptions.
/// </summary>
public abstract class BindingDetail : MonoBehaviour, ISharedPropertyUser
{
	public string IncomingProperty = string.Empty;
	public string ComponentProperty = string.Empty;
	public MonoBehaviour Comp;

	protected SharedProperty Prop;

	/// <summary>
	/// The text written into the component for the property's current value.
	/// </summary>
	protected abstract string Convert(SharedProperty P);

	protected void Start()
	{
		Bind();
	}

	/// <summary>
	/// The property may be made after this binding, so it is looked for every frame until found.
	/// </summary>
	protected void Update()
	{
		if (Prop == null)
			Bind();
	}

	void Bind()
	{
		Prop = InteractionSystem.Depend(gameObject, this, IncomingProperty);
		if (Prop != null)
			PropertyUpdated();
	}

	public void PropertyUpdated()
	{
		BindingReflectionOptions Target = BindingReflectionOptions.Get(Comp, ComponentProperty);
		if (Target == null)
		{
			Debug.LogWarning("Binding: " + Comp.GetType().Name + " has no member " + ComponentProperty);
			return;
		}
		Target.SetValue(Convert(Prop));
	}

	/// <summary>
	/// Converts text to a member's type. Text that is not a number gives NaN for a float, which
	/// the responses skip.
	/// </summary>
	public static object GetCompatibleObject(Type T, string S)
	{
		if (T == typeof(string))
			return S;
		float F;
		bool Numeric = float.TryParse(S, out F);
		if (T == typeof(float))
			return Numeric ? F : float.NaN;
		if (T == typeof(int))
			return Numeric ? Mathf.RoundToInt(F) : 0;
		if (T == typeof(bool))
			return Numeric ? F != 0 : S.Trim().ToLower() == "true";
		if (T.IsEnum)
			return Enum.Parse(T, S, true);
		return System.Convert.ChangeType(S, T);
	}
}
