using UnityEngine;

/// <summary>
/// A shared property for a measured value, with its range and display format. A Format that
/// starts with '|' lists labels, "|0=Off|1=On"; any other Format is a composite format for the
/// number, "{0:f2}°C".
/// </summary>
public class SharedVariable : SharedProperty
{
	public string Format = "{0}";
	public float Minimum = 0;
	public float Maximum = 100;
	public bool Visible = true;

	/// <summary>
	/// The value as it is shown; text that is not a number, or without a label, is shown as it is.
	/// </summary>
	public string AsString()
	{
		float F;
		bool Numeric = float.TryParse(Value, out F);
		if (Format.Length > 0 && Format[0] == '|')
		{
			string Key = Numeric ? Mathf.RoundToInt(F).ToString() : Value;
			foreach (string Label in Format.Split('|'))
			{
				int Eq = Label.IndexOf('=');
				if (Eq > 0 && Label.Substring(0, Eq) == Key)
					return Label.Substring(Eq + 1);
			}
			return Value;
		}
		if (!Numeric)
			return Value;
		try
		{
			return string.Format(Format, F);
		}
		catch (System.FormatException)
		{
			return Value;
		}
	}
}
