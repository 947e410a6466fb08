using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>History: going back in time, playback, ranges, the scrubber, comparisons, the older engine's range picker
/// with the hoist's recorded trail, live path motion and offline playback of a recorded file.</summary>
public class HistoryTests
{
    const string Level = "2:2:measurement", Position = "10:6:measurement", Tank = "Feed Tank T-101";

    static DynamicServerSource Viewer(string scene = null)
    {
        Harness.Load(scene);
        var host = Harness.StartServer();
        Harness.Frames(1);
        Harness.Do("send VEWebComms SetServerAndAsset " + host + "/s/works|1");
        var dss = Harness.Find("Core").GetComponent<DynamicServerSource>();
        Assert.True(Harness.Until(() => dss.Subscribed && dss.RefreshCount > 0 && TankLevel != "", 60), "no live values");
        return dss;
    }

    static string Value(string obj, string name) { return Harness.Find(obj).GetComponents<SharedVariable>().First(s => s.Name == name).Value; }
    static string TankLevel { get { return Value(Tank, "Level"); } }
    static float Number(string obj, string name) { return float.Parse(Value(obj, name)); }
    static string Text(string path) { return Harness.Find(path).GetComponent<Text>().text; }
    static double Unix(DateTime t) { return (t.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
    static double Recorded(string code, DateTime t) { return Harness.Site.Data.FindPoint(code).Number(Math.Floor(Unix(t))); }
    static void Plant(string code, string value) { Harness.Site.Data.FindPoint(code).Rule = new Server.Rule { Values = new[] { value } }; }
    static string State { get { return Text("History Panel/StateText") + " " + Text("History Panel/SubStateText"); } }
    static string Moment(DateTime t) { return t.ToString("HH:mm:ss dd/MM/yyyy"); }
    static void Press(string path, string arg = "") { Assert.Equal("", Harness.Do("press \"" + path + "\" " + arg)); }

    /// <summary>Runs frames until the condition holds; fails showing the state and the tank's level.</summary>
    static void Wait(Func<bool> condition, double seconds = 20) { Assert.True(Harness.Until(condition, seconds), State + " " + TankLevel); }

    /// <summary>The moment the state shows (MinValue while it shows none).</summary>
    static DateTime Shown { get { DateTime d; DateTime.TryParseExact(State, "HH:mm:ss dd/MM/yyyy", null, DateTimeStyles.None, out d); return d; } }

    /// <summary>A steady ramp on the point, 0.1 a second, at 500 at t, so interpolated values are exact.</summary>
    static void Ramp(string code, DateTime t)
    {
        Harness.Site.Data.FindPoint(code).Rule = new Server.Rule { Kind = "ramp", A = 0, B = 1000, Period = 10000, Phase = 5000 - Math.Floor(Unix(t)) % 10000, Places = 1 };
    }

    /// <summary>Presses the active object under parent whose text (or whose child's text) reads text.</summary>
    static void PressText(string parent, string text)
    {
        var t = Harness.Find(parent).GetComponentsInChildren<Text>().First(x => x.gameObject.activeInHierarchy && x.text == text);
        Assert.True(ExecuteEvents.Press(t.GetComponent<Button>() != null ? t.gameObject : t.transform.parent.gameObject, null));
        Harness.Frames(1);
    }

    /// <summary>Picks a moment on the open calendar (year and month popups, a day cell, the time slider) and commits it.</summary>
    static void PickMoment(DateTime t, string commit = "Commit")
    {
        if (t.Year != DateTime.Now.Year) { Press("TimeEditor/Year"); PressText("Popup Menu", t.Year.ToString()); }
        Press("TimeEditor/Month");
        PressText("Popup Menu", t.ToString("MMMM", CultureInfo.InvariantCulture).Replace("February", "Feburary"));
        PressText("TimeEditor/Calendar", t.ToString("dd"));
        Press("TimeEditor/TimeSlider", ((int)t.TimeOfDay.TotalSeconds).ToString());
        Press("TimeEditor/" + commit);
    }

    static DateTime LastMonth(int h, int m)
    {
        var d = DateTime.Today.AddMonths(-1);
        return new DateTime(d.Year, d.Month, Math.Min(DateTime.Today.Day, 28), h, m, 30);
    }

    /// <summary>The main viewer gone back to a moment through the time controls; recorded changes the site's data first.</summary>
    static DynamicServerSource GoBackTo(DateTime t, bool ramp = true, Action recorded = null)
    {
        var dss = Viewer();
        if (ramp) Ramp(Level, t);
        if (recorded != null) recorded();
        Press("History Panel/Time");
        PickMoment(t);
        Wait(() => State == Moment(t));
        return dss;
    }

    [Fact]
    public void GoingBackInTimeShowsTheRecordedValuesUntilBackToLive()
    {
        var t = LastMonth(10, 15);
        var dss = GoBackTo(t, false);
        Harness.Frames(3);
        Assert.True(dss.Paused);
        Assert.Equal(Recorded(Level, t), float.Parse(TankLevel), 2);
        Assert.Equal(Recorded(Position, t), Number("Hoist H-501", "Position"), 2);
        Assert.Equal("Paused", Text("SpeedDisplay/SpeedIndicator"));
        Assert.True(Harness.Find("History Panel/PlaybackControl").activeSelf);
        // The plant moves on, unseen while history shows; back to live it shows.
        Plant(Level, "12.5");
        Harness.Frames(100);
        Assert.Equal(Recorded(Position, t), Number("Hoist H-501", "Position"), 2);
        Press("History Panel/Live");
        Wait(() => TankLevel == "12.5");
        Assert.Equal("LIVE DATA", State);
        Assert.False(Harness.Find("History Panel/PlaybackControl").activeSelf);
    }

    [Fact]
    public void GoingBackReleasesTheLiveSubscriptionOnTheServer()
    {
        var dss = Viewer();
        var id = (string)typeof(DynamicServerSource).GetField("Subscription", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dss);
        var t = LastMonth(9, 0);
        Press("History Panel/Time");
        PickMoment(t);
        Wait(() => State == Moment(t));
        // An update for a released subscription is answered as for an unknown one.
        var update = "http://127.0.0.1:" + Harness.Site.DataPort + "/update?id=" + id;
        Assert.True(Harness.Until(() => new System.Net.WebClient().DownloadString(update) == "<r><point/></r>"));
    }

    [Fact]
    public void PlayingHistoryRunsAtTheChosenSpeedFetchingOnUntilTheDataStops()
    {
        var t = LastMonth(8, 0);
        GoBackTo(t);
        Assert.Equal("500", TankLevel);
        Press("PlaybackControl/Play");
        Assert.Equal("1x Speed", Text("SpeedDisplay/SpeedIndicator"));
        Press("PlaybackControl/SpeedUp");
        Press("PlaybackControl/SpeedUp");
        Assert.Equal("4x Speed", Text("SpeedDisplay/SpeedIndicator"));
        Keys("RightBracket");
        Assert.Equal(8, DataCore.GetCore().GetComponent<ARDIHistoryPlayback>().PlaybackSpeed);
        Keys("LeftBracket", "LeftBracket");
        Press("PlaybackControl/SlowDown");
        Assert.Equal("1x Speed", Text("SpeedDisplay/SpeedIndicator"));
        Press("PlaybackControl/SpeedDisplay");
        Assert.Equal("Select A Speed", Text("Popup Menu/Panel/Heading"));
        PressText("Popup Menu", "64x Speed");
        Assert.Equal("64x Speed", Text("SpeedDisplay/SpeedIndicator"));
        // Well past the first segment: the next ones were fetched, and the values follow the recording.
        Harness.Frames(1600);
        Wait(() => Shown > t.AddMinutes(35), 30);
        Assert.Equal(Recorded(Level, Shown), float.Parse(TankLevel), 0);
        Press("PlaybackControl/Play");
        Assert.Equal("Paused", Text("SpeedDisplay/SpeedIndicator"));
        Wait(() => Shown != DateTime.MinValue);
        var paused = State;
        Harness.Frames(50);
        Assert.Equal(paused, State);
        // The server goes away during playback: the next segment cannot come, and the state says so.
        Press("PlaybackControl/Play");
        Press("PlaybackControl/SpeedDisplay");
        PressText("Popup Menu", "1024x Speed");
        Harness.Site.Stop();
        Wait(() => State == "N/A NO DATA", 30);
    }

    [Fact]
    public void RangeModeShowsTheAverageOverTheSpanAndStepsTheWindow()
    {
        var t = LastMonth(14, 0);
        GoBackTo(t);
        Press("History Panel/RangeControl");
        Press("SpanEditor/Add Ten Minutes");
        Press("SpanEditor/Add Ten Minutes");
        Press("SpanEditor/Deduct Ten Minutes");
        Assert.Equal("10 mins", Text("SpanEditor/SpanTotalLength"));
        Press("SpanEditor/CommitRange");
        Assert.False(Harness.Find("SpanEditor").activeSelf);
        Assert.Equal("10 mins", Text("SpeedDisplay/SpeedIndicator"));
        // The ramp's average over the ten minutes from the moment (its samples every 30 s), then a window on and two back.
        Wait(() => State == Moment(t) && TankLevel == "528.5");
        Press("PlaybackControl/SpeedUp");
        Wait(() => State == Moment(t.AddMinutes(10)) && TankLevel == "588.5");
        Press("PlaybackControl/SlowDown");
        Press("PlaybackControl/SlowDown");
        Wait(() => State == Moment(t.AddMinutes(-10)) && TankLevel == "468.5");
        // Spans read in hours and minutes, and are never cut below a minute.
        Press("History Panel/RangeControl");
        Press("SpanEditor/Add Hour");
        Assert.Equal("1 hr, 10 mins", Text("SpanEditor/SpanTotalLength"));
        for (int i = 0; i < 8; i++) Press("SpanEditor/Deduct Ten Minutes");
        Assert.Equal("1 min", Text("SpanEditor/SpanTotalLength"));
    }

    static DateTime SpanText(string end) { return DateTime.ParseExact(Text("History Panel/SpanText" + end), "<b>HH:mm</b> dd/MM/yyyy", null); }

    [Fact]
    public void EventsAndTimeRangesOfThePlayMenuSetTheScrubberWhichMovesTheMoment()
    {
        Viewer();
        Press("Menu/Play Button");
        Press("Menu/Playback/Event Button");
        Assert.True(Harness.Until(() => Harness.Find("Menu/Playback").GetComponentsInChildren<Text>().Any(x => x.text == "Pump P-101 trip")));
        PressText("Menu/Playback", "Pump P-101 trip");
        PressText("Popup Menu", "Change To...");
        Assert.True(Harness.Find("TimeScroller").activeSelf);
        Assert.Equal(20, (SpanText("B") - SpanText("A")).TotalMinutes);
        Assert.InRange((DateTime.Now - SpanText("A")).TotalHours, 2.9, 3.1);
        Wait(() => Shown != DateTime.MinValue);
        var start = Shown;
        Assert.Equal(SpanText("A"), start.AddSeconds(-start.Second));
        Assert.Equal(Recorded(Level, start), float.Parse(TankLevel), 2);
        // Scrubbing ten minutes on: the moment moves once the slider rests.
        Press("TimeScroller/Slider", "600");
        Wait(() => State == Moment(start.AddMinutes(10)));
        Harness.Frames(2);
        Assert.Equal(Recorded(Level, start.AddMinutes(10)), float.Parse(TankLevel), 2);
        Assert.Equal(600, Harness.Find("TimeScroller/Slider").GetComponent<Slider>().value);
        // The pointer over the scrubber shows the time under it (here a quarter along); off it, the tip goes.
        var bar = Harness.Find("TimeScroller/Slider").transform;
        Harness.Do(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", bar.position.x - 100, bar.position.y));
        Harness.Frames(2);
        Assert.Equal(Moment(start.AddMinutes(5)), Moment(DateTime.Parse(Text("TimeScroller/Tip/Tooltip"))));
        Harness.Do("mouse 0 0");
        Harness.Frames(40);
        Assert.False(Harness.Find("TimeScroller/Tip").activeSelf);
        // Over a range the speeds include playing all of it in a given time: 20 minutes in one is 20x.
        Press("PlaybackControl/Play");
        Press("PlaybackControl/SpeedDisplay");
        PressText("Popup Menu", "Playback in 1 min.");
        Assert.Equal("20x Speed", Text("SpeedDisplay/SpeedIndicator"));
        // A time range: the last hour.
        Press("Menu/Play Button");
        Press("Menu/Playback/Time Button");
        PressText("Menu/Playback", "Last Hour");
        PressText("Popup Menu", "Change To...");
        Wait(() => Shown > start.AddHours(1));
        Assert.InRange((DateTime.Now - Shown).TotalMinutes, 59, 61);
        Assert.Equal(Shown.AddSeconds(-Shown.Second), SpanText("A"));
    }

    static string Vibration { get { return Value("Pump P-102", "Vibration - Inboard"); } }
    static string Response(string obj) { return Harness.Find(obj).GetComponent<Renderer>().sharedMaterial.GetTexture("_Response").name; }
    static string Comparison { get { return Text("History Panel/ComparisonTimeText") + " " + Text("History Panel/ComparisonTimeSubtitle"); } }

    [Fact]
    public void ComparingShowsTheDifferenceInDifferentialColours()
    {
        var t = LastMonth(9, 0);
        // The pump's state was recorded as text: it is shown as it was, beside the compared values.
        GoBackTo(t, recorded: () => Plant("3:7:status", "Tripped"));
        Press("Menu/Display Mode Button");
        PressText("Menu/Display Mode/Modes/Content", "Level");
        Harness.Frames(60);
        Assert.NotEqual("Differential Scale", Response(Tank));
        // A recorded moment against another: the comparison's value less the moment's.
        Press("History Panel/Compare");
        Assert.Equal("SELECT DATE/TIME", Comparison);
        Press("History Panel/Compare Time");
        PickMoment(t.AddSeconds(150));
        Wait(() => State == Moment(t) && TankLevel == "15");
        Assert.Equal(Moment(t.AddSeconds(150)), Comparison);
        Harness.Frames(3);
        Assert.Equal("Differential Scale", Response(Tank));
        Assert.Equal("15", TankLevel);
        Assert.Equal("Tripped", Value("Pump P-101", "Running"));
        // Compare again: the moment's own values and colours.
        Press("History Panel/Compare");
        Wait(() => TankLevel == "500");
        Harness.Frames(3);
        Assert.NotEqual("Differential Scale", Response(Tank));
        // Live against a recorded moment: each live value as it comes, less the recorded one (a vibration at 1.2 till now).
        Press("History Panel/Live");
        Press("History Panel/Compare");
        Press("History Panel/Compare Time");
        PickMoment(LastMonth(11, 0));
        var engine = DataCore.GetCore().GetComponent<ARDIHistoryPlayback>();
        // The live source may still be resubscribing (shown as "NO") when the comparison starts.
        Wait(() => engine.Status == ARDIHistoryPlayback.HistorianStatus.livecomparison && State == "LIVE DATA");
        Assert.Equal(Moment(LastMonth(11, 0)), Comparison);
        // At once, also for a value that does not change: none higher than then.
        Wait(() => Vibration == "0", 5);
        Plant("4:14:measurement", "3");
        Wait(() => Math.Abs(float.Parse(Vibration) - 1.8f) < 0.001f);
        Assert.Equal("Differential Scale", Response(Tank));
        // Leaving the comparison shows the live value at once.
        Press("History Panel/Compare");
        Wait(() => Vibration == "3", 5);
    }

    static readonly Vector3 Start = new Vector3(-8, 4, -6), Middle = new Vector3(7, 3, 8), End = new Vector3(8, 4, -6);

    [Fact]
    public void TheHoistMovesAlongItsPathByItsLiveValue()
    {
        Viewer();
        var hoist = Harness.Find("Hoist H-501").transform;
        // Waypoints: 0 % at (-8,4,-6), 50 % three above the heat exchanger at (7,0,8), 100 % at (8,4,-6).
        foreach (var p in new[] { "0", "25", "100", "75", "50" })
        {
            Plant(Position, p);
            Assert.True(Harness.Until(() => Value("Hoist H-501", "Position") == p, 20));
            Harness.Frames(1);
            float f = float.Parse(p) / 50;
            var at = f <= 1 ? Vector3.Lerp(Start, Middle, f) : Vector3.Lerp(Middle, End, f - 1);
            Assert.True((hoist.position - at).magnitude < 0.01f, p + ": " + hoist.position);
        }
        // The waypoint follows the exchanger when it moves, within a second.
        Harness.Find("Heat Exchanger E-301").transform.position += new Vector3(2, 0, 0);
        Assert.True(Harness.Until(() => (hoist.position - new Vector3(9, 3, 8)).magnitude < 0.01f, 10), hoist.position.ToString());
    }

    static string Drawn(string part) { return GUIFrame.Drawn.FirstOrDefault(l => l.Contains(part)); }

    /// <summary>Clicks the centre of the IMGUI control drawn last frame whose line holds the text.</summary>
    static void ClickDrawn(string part)
    {
        var r = Drawn(part).Split(' ')[1].Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        Harness.Do("click " + (r[0] + r[2] / 2) + " " + (Screen.height - r[1] - r[3] / 2));
    }

    /// <summary>The time the picker shows beside its step buttons, on the day nearest the range's start.</summary>
    static DateTime PickerTime(DateTime from)
    {
        var l = Drawn("Label 190,205");
        var d = l == null ? DateTime.MinValue : from.Date.Add(TimeSpan.Parse(l.Split('"')[1]));
        return d < from.AddHours(-12) ? d.AddDays(1) : d;
    }

    /// <summary>Whether a point lies on the hoist's path, or near (within the tolerance) the line through the given points.</summary>
    static bool OnPath(Vector3 p, float tolerance = 0.01f, params Vector3[] line)
    {
        if (line.Length == 0) line = new[] { Start, Middle, End };
        Func<Vector3, Vector3, float> leg = (x, y) => (p - Vector3.Lerp(x, y, Mathf.Clamp01(Vector3.Dot(p - x, y - x) / Mathf.Max((y - x).sqrMagnitude, 1e-6f)))).magnitude;
        return Enumerable.Range(1, line.Length - 1).Any(i => leg(line[i - 1], line[i]) < tolerance);
    }

    static MovementTraceFromHistory Trace { get { var t = Harness.Find("Hoist H-501/Tracker"); return t == null ? null : t.GetComponent<MovementTraceFromHistory>(); } }

    [Fact]
    public void TheOlderEngineReplaysAChosenRangeAndTracesTheHoistsRecordedPath()
    {
        var dss = Viewer("DateRangeHistory");
        Press("Canvas/History Range");
        Assert.NotNull(Drawn("Box 10,60,330,200 \"History Range\""));
        var from = DateTime.Parse(Drawn("TextField 90,85").Split('"')[1], CultureInfo.InvariantCulture);
        Assert.InRange((DateTime.Now - from).TotalMinutes, 59, 61);
        // Raw values from the start of the range, at normal speed.
        ClickDrawn("\"Play\"");
        Assert.True(Harness.Until(() => PickerTime(from) > from && PickerTime(from) < from.AddMinutes(1), 20), Drawn("Label 190,205"));
        Assert.True(dss.Paused);
        var start = PickerTime(from);
        Harness.Frames(250);
        Assert.InRange((PickerTime(from) - start).TotalSeconds, 4, 6);
        Assert.InRange(Number("Hoist H-501", "Position") - Recorded(Position, PickerTime(from)), -2, 2);
        // A segment that the server fails is asked for again, and playback goes on past it.
        int errors = 0;
        Application.logMessageReceived += (m, st, ty) => { if (m.StartsWith("Error Response")) errors++; };
        var hoist = Harness.Site.Data.FindPoint(Position);
        var rule = hoist.Rule;
        hoist.Rule = null;
        Assert.True(Harness.Until(() => errors > 0, 30));
        hoist.Rule = rule;
        Assert.True(Harness.Until(() => PickerTime(from) > from.AddSeconds(100), 60), Drawn("Label 190,205"));
        // Averages a minute apart: the hoist's recorded path around the moment is drawn as a trail with a beacon.
        ClickDrawn("\"avg\"");
        ClickDrawn("TextField 90,157");
        Harness.Do("type 60");
        ClickDrawn("\"Play\"");
        Assert.True(Harness.Until(() => Trace != null && Harness.Find("TrackerTrail Renderer/MotionBeaconPrefab(Clone)") != null, 20));
        var trace = Trace;
        Assert.Equal(61, trace.Points.Count);
        Assert.All(trace.Points, p => Assert.True(OnPath(p.Position), p.Position.ToString()));
        var trail = Harness.Find("TrailBaseObject/TrackerTrail Renderer");
        Assert.Equal("MotionTracker", trail.GetComponent<Renderer>().sharedMaterial.name);
        Assert.True(trail.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
        var beacon = Harness.Find("TrackerTrail Renderer/MotionBeaconPrefab(Clone)").transform;
        var at = beacon.position;
        Harness.Frames(20);
        Assert.NotEqual(at, beacon.position);
        // It follows a spline through the trail's points (minute averages), which may lie on different legs of the path.
        Assert.True(OnPath(beacon.position, 1.5f, trace.Points.Select(p => p.Position).ToArray()), beacon.position.ToString());
        // One split on: the next minute's trail.
        var moment = PickerTime(from);
        ClickDrawn("\">\"");
        Assert.True(Harness.Until(() => PickerTime(from) == moment.AddSeconds(60) && Trace != null && Trace != trace && Trace.Points.Count == 61, 20), Drawn("Label 190,205"));
        Assert.NotEqual(trace.Points[0].Position, Trace.Points[0].Position);
        // Close: live values again.
        ClickDrawn("\"Close\"");
        Assert.True(Harness.Until(() => !dss.Paused && Drawn("History Range") == null, 20));
    }

    [Fact]
    public void ARecordedRunPlaysBackWithItsKeysTimelineAndDifference()
    {
        var cwd = Directory.GetCurrentDirectory();
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "recorded-" + Guid.NewGuid().ToString("N"))).FullName;
        try
        {
            // The batch file and an hour's run, a row every 10 s: the temperature rises 1 a row from 1000.
            Directory.SetCurrentDirectory(dir);
            File.WriteAllText(@"c:\FENRIREL\Furnace\Furnace.bxml", "<batch><name>Blast</name><file>runs/blast1.csv</file><granularity>10</granularity>"
                + "<mapping from=\"Temp\" to=\"Furnace.Temperature\"/></batch>");
            File.WriteAllText(@"c:\FENRIREL\Data\blast1.txt", "Time\tTemp\n" + string.Concat(Enumerable.Range(0, 361).Select(i =>
                new DateTime(2026, 1, 5, 8, 0, 0).AddSeconds(10 * i).ToString("yyyy-MM-dd HH:mm:ss") + "\t" + (1000 + i) + "\n")));
            Harness.Load("OfflinePlayback");
            Harness.Frames(2);
            Assert.Null(Drawn("Timeline"));
            Harness.Do("key R");
            float w = Screen.width - 180;
            Assert.NotNull(Drawn("Box 10,10," + w + ",15 \"\" style=Timeline"));
            Assert.NotNull(Drawn("Texture 5,25,10,20 \"Pointer A\""));
            Assert.Contains("textmesh Furnace/Temperature \"Temperature 1000 °C\"", Player.ScreenView());
            Harness.Frames(99);
            Assert.Equal(1000.2f, Temperature, 1);
            // E and Q step the speed ladder, P pauses.
            Keys("E", "E", "E", "Q");
            Assert.NotNull(Drawn("\"1s = 10s\""));
            Harness.Do("key P");
            Assert.NotNull(Drawn("\"Paused\""));
            var paused = Value("Furnace", "Temperature");
            Harness.Frames(50);
            Assert.Equal(paused, Value("Furnace", "Temperature"));
            // A click half way along the bar seeks there and, paused, plays on at normal speed.
            Harness.Do("click " + (10 + w / 2) + " " + (Screen.height - 17));
            Harness.Frames(1);
            Assert.Equal(1179.5f, Temperature, 0);
            Assert.NotNull(Drawn("\"Normal Speed\""));
            Assert.NotNull(Drawn("Texture " + (5 + w / 2) + ",25,10,20 \"Pointer A\""));
            // A right click at a quarter sets moment B: A less B, in differential colours.
            Harness.Do("click " + (10 + w / 4) + " " + (Screen.height - 17) + " 1");
            Harness.Frames(1);
            Assert.Equal(89.75f, Temperature, 0);
            Assert.NotNull(Drawn("\"Pointer B\""));
            Assert.NotNull(Drawn("\"vs "));
            Assert.True(Harness.Find("Core").GetComponent<DisplayModeBase>().Differential);
            // Escape leaves B, then history.
            Harness.Do("key Escape");
            Assert.InRange(Temperature, 1179, 1181);
            Assert.Null(Drawn("\"Pointer B\""));
            Assert.False(Harness.Find("Core").GetComponent<DisplayModeBase>().Differential);
            // At an hour a second the run ends within a second, and playback stops near its last values.
            Keys("E", "E", "E", "E", "E", "E");
            Assert.NotNull(Drawn("\"1s = 1h\""));
            Harness.Frames(60);
            Assert.NotNull(Drawn("\"Paused\""));
            Assert.InRange(Temperature, 1352, 1360);
            Harness.Frames(10);
            Harness.Do("key Escape");
            Harness.Frames(1);
            Assert.Null(Drawn("Timeline"));
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
            Directory.Delete(dir, true);
        }
    }

    static float Temperature { get { return Number("Furnace", "Temperature"); } }
    static void Keys(params string[] keys) { foreach (var k in keys) Harness.Do("key " + k); }

    /// <summary>The active day cell showing day, as "RowN/CALM".</summary>
    static string Cell(int day)
    {
        var t = Harness.Find("TimeEditor/Calendar").GetComponentsInChildren<Text>().FirstOrDefault(x => x.gameObject.activeInHierarchy && x.text == day.ToString("00"));
        return t == null ? null : t.transform.parent.name + "/" + t.name;
    }

    [Fact]
    public void TheCalendarLaysMonthsOutMondayFirstAndKeepsToDaysThatExist()
    {
        Harness.Load();
        Harness.Frames(1);
        Press("History Panel/Time");
        int leap = Enumerable.Range(DateTime.Now.Year - 9, 9).First(DateTime.IsLeapYear);
        PickMoment(new DateTime(leap, 2, 29, 12, 0, 0), "Cancel");
        Press("History Panel/Time");
        Assert.Equal(leap + " Feburary", Text("TimeEditor/Year") + " " + Text("TimeEditor/Month"));
        Assert.NotNull(Cell(29));
        // The year before has no 29 February: the 28th is picked.
        Press("TimeEditor/Year");
        PressText("Popup Menu", (leap - 1).ToString());
        Assert.Null(Cell(29));
        Assert.Equal(new Color(0.1f, 0.1f, 0.8f, 1), Harness.Find("TimeEditor/Calendar/" + Cell(28)).GetComponent<Text>().color);
        // Each day under its weekday, Monday first; a month over five weeks takes the sixth row.
        var six = Enumerable.Range(1, 12).Select(m => new DateTime(leap - 1, m, 1)).First(d => ((int)d.DayOfWeek + 6) % 7 + DateTime.DaysInMonth(d.Year, d.Month) > 35);
        Press("TimeEditor/Month");
        PressText("Popup Menu", six.ToString("MMMM", CultureInfo.InvariantCulture).Replace("February", "Feburary"));
        for (var d = six; d.Month == six.Month; d = d.AddDays(1))
        {
            int n = ((int)six.DayOfWeek + 6) % 7 + d.Day - 1;
            Assert.Equal("Row" + (n / 7 + 1) + "/CAL" + (n % 7 + 1), Cell(d.Day));
        }
    }
}
