using UnityEngine;

public class TextSplitter : MonoBehaviour 
{
	/// <summary>
	/// Height of the last result from Split, written as a side effect, so it is only valid right
	/// after a call.
	/// </summary>
	public static float TotalHeight;

	/// <summary>
	/// Wraps text at spaces to fit Width by inserting newlines; a word wider than Width stays on
	/// its own unbroken line.
	/// </summary>
	public static string Split(string Splitter, float Width, GUIStyle S)
	{
		Vector2 cs = S.CalcSize(new GUIContent(Splitter));
		// Text that already fits is returned unchanged.
		if (cs.x < Width)
		{
			TotalHeight = S.CalcHeight(new GUIContent(Splitter), Width);
			return Splitter;
		}

		char[] Delim = new char[1];
		Delim[0] = ' ';

		string[] Split = Splitter.Split(Delim);

		int Lines = 0;
		string Result = "";

		for (int x = 0; x<Split.Length; x++)
		{
			string Now;

			if (x == 0)
				Now = Split[x];
			else
				Now = Result + " " + Split[x];

			cs = S.CalcSize (new GUIContent (Now));

			if (cs.x > Width) 
			{
				// An overflowing word is appended without a newline while Lines is 0; after any
				// word Lines is at least 1, so later overflows start a new line.
				if (Lines == 0)
				{
					Result += Split[x];
					Lines = 1;
				}
				else
				{
					Lines = 1;

					Result += "\n";
					Result += Split[x];
				}
			}
			else
			{
				Result = Now;
				Lines++;
			}
		}

		TotalHeight = S.CalcHeight(new GUIContent(Result), Width);

		return Result;
	}
}
