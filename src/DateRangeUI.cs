using UnityEngine;
using System;

/// <summary>
/// The older history picker for HistoryPlayback, drawn while enabled: a From/To range, a function
/// (raw samples, or the average, minimum or maximum per split), the split length in seconds and an
/// optional comparison start. Play hands the choice to the engine, which polls these fields, and
/// the step buttons move its cursor by one split.
/// </summary>
public class DateRangeUI : MonoBehaviour
{
	public DateTime From;
	public DateTime To;
	public bool Comparison;
	public DateTime ComparisonTime;
	/// <summary>
	/// Set by Play; the engine clears it when it starts on the range.
	/// </summary>
	public bool StartHistorian;
	/// <summary>
	/// True from Play until Close; the engine only takes up a range while it is set.
	/// </summary>
	public bool ShowTimeControl;
	public Rect Area = new Rect(10, 60, 330, 200);

	string Function = "raw";
	float SplitLength = 0;

	// What the user is editing; applied on Play, since the engine reads the fields every frame.
	string FromText, ToText, SplitText = "0", CompareText = string.Empty;
	string PendingFunction = "raw";
	bool PendingComparison;
	string Message = string.Empty;
	static readonly string[] Functions = { "raw", "avg", "min", "max" };
	const string Format = "yyyy-MM-dd HH:mm:ss";

	public string GetFunction()
	{
		return Function;
	}

	public float GetSplitLength()
	{
		return SplitLength;
	}

	/// <summary>
	/// Opens the picker (a menu button calls this); the first range offered is the last hour.
	/// </summary>
	public void Show()
	{
		if (FromText == null)
		{
			DateTime Now = DateTime.Now;
			ToText = Now.ToString(Format);
			FromText = Now.AddHours(-1).ToString(Format);
			CompareText = Now.AddDays(-1).AddHours(-1).ToString(Format);
		}
		enabled = true;
	}

	HistoryPlayback Engine()
	{
		HistoryPlayback HP = DataCore.GetCore().GetComponent<HistoryPlayback>();
		return HP != null ? HP : FindObjectOfType<HistoryPlayback>();
	}

	public void Play()
	{
		DateTime F, T, C = DateTime.MinValue;
		float S;
		if (!DateTime.TryParse(FromText, out F) || !DateTime.TryParse(ToText, out T) || T <= F)
		{
			Message = "From must be a time before To";
			return;
		}
		if (!float.TryParse(SplitText, out S) || S < 0)
		{
			Message = "Split must be a number of seconds";
			return;
		}
		if (PendingComparison && !DateTime.TryParse(CompareText, out C))
		{
			Message = "Comparison must be a time";
			return;
		}

		Message = string.Empty;
		From = F;
		To = T;
		Function = PendingFunction;
		SplitLength = S;
		Comparison = PendingComparison;
		ComparisonTime = C;

		Engine().EnableHistorian();
		ShowTimeControl = true;
		StartHistorian = true;
	}

	/// <summary>
	/// Moves the engine's cursor one split (or a minute without splits) within the range.
	/// </summary>
	public void Step(int Direction)
	{
		HistoryPlayback HP = Engine();
		DateTime At = HP.CurrentViewTime.AddSeconds(Direction * (SplitLength > 0 ? SplitLength : 60));
		if (At < From || At > To)
			return;
		HP.SetCursor(At);
	}

	/// <summary>
	/// Stops history and goes back to live values.
	/// </summary>
	public void Close()
	{
		ShowTimeControl = false;
		Engine().DisableHistorian();
		enabled = false;
	}

	void OnGUI()
	{
		float x = Area.x + 10;
		float y = Area.y + 25;
		GUI.Box(Area, "History Range");

		GUI.Label(new Rect(x, y, 70, 20), "From");
		FromText = GUI.TextField(new Rect(x + 70, y, 240, 20), FromText);
		y += 24;
		GUI.Label(new Rect(x, y, 70, 20), "To");
		ToText = GUI.TextField(new Rect(x + 70, y, 240, 20), ToText);
		y += 24;

		for (int i = 0; i < Functions.Length; i++)
		{
			string Name = Functions[i] == PendingFunction ? "[" + Functions[i] + "]" : Functions[i];
			if (GUI.Button(new Rect(x + i * 78, y, 74, 20), Name))
				PendingFunction = Functions[i];
		}
		y += 24;
		GUI.Label(new Rect(x, y, 70, 20), "Split (s)");
		SplitText = GUI.TextField(new Rect(x + 70, y, 80, 20), SplitText);
		y += 24;

		if (GUI.Button(new Rect(x, y, 100, 20), (PendingComparison ? "[x]" : "[ ]") + " Compare"))
			PendingComparison = !PendingComparison;
		if (PendingComparison)
			CompareText = GUI.TextField(new Rect(x + 110, y, 200, 20), CompareText);
		y += 24;

		if (GUI.Button(new Rect(x, y, 70, 20), "Play"))
			Play();
		if (ShowTimeControl)
		{
			if (GUI.Button(new Rect(x + 80, y, 40, 20), "<"))
				Step(-1);
			if (GUI.Button(new Rect(x + 125, y, 40, 20), ">"))
				Step(1);
			GUI.Label(new Rect(x + 170, y, 70, 20), Engine().CurrentViewTime.ToString("HH:mm:ss"));
		}
		if (GUI.Button(new Rect(x + 240, y, 70, 20), "Close"))
			Close();
		y += 24;

		if (Message != string.Empty)
			GUI.Label(new Rect(x, y, 310, 20), Message);
	}
}
