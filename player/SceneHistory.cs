// Scene part: history playback of the main viewer (the time controls: calendar, play and speed, range, scrubber and
// comparison), the older engine's date-range scene with the recorded path trail, and the offline recorded playback scene.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>A text that is also a button (the calendar's year and month).</summary>
    static GameObject HsTextButton(string name, GameObject parent, Component target, string method)
    {
        var go = UI(name, parent, "Text", "Button");
        Wire(go.GetComponent<Button>().onClick, target, method);
        return go;
    }

    static Sprite HsSprite(string name) { return Sprite.Create(new Texture2D(2, 2) { name = name }, new Rect(0, 0, 2, 2), Vector2.zero); }

    static partial void History(Viewer v)
    {
        var core = v.Core;
        var engine = Add(core, "ARDIHistoryPlayback");
        foreach (var c in new[] { "DynamicServerSource", "DisplayModeBase", "Escapable" }) Add(core, c);
        var panel = Place(UI("History Panel", v.Canvas, "Animator"), 0, -300, 700, 140);
        var tc = (TimeControlUI)Add(panel, "TimeControlUI", "ARDIPlaybackEngine", engine, "PlaySprite", HsSprite("Play"), "PauseSprite", HsSprite("Pause"));
        Place(Button("Time", panel, tc, "ShowTimeEditor"), -300, 40);
        Place(Button("Live", panel, tc, "CancelTimeEditor"), -300, 10);
        Place(Button("Compare", panel, tc, "CompareButton"), -300, -20);
        Place(Button("Compare Time", panel, tc, "ShowTimeEditorForComparison"), -300, -50);

        // The state: a time over a date (or LIVE over DATA), and the comparison time.
        var state = Place(Text(panel, "StateText", "LIVE").gameObject, -180, 30);
        var sub = Place(Text(panel, "SubStateText", "DATA").gameObject, -180, 5);
        var cmp = Place(Text(panel, "ComparisonTimeText", "").gameObject, -180, -25);
        var cmpSub = Place(Text(panel, "ComparisonTimeSubtitle", "").gameObject, -180, -50);
        var buffer = Place(UI("BufferOverlay", panel, "Image", "Animator"), 0, 0, 700, 140);
        buffer.SetActive(false);

        // The calendar: six rows of seven day cells, the year and month (popups), the time of day.
        var editor = Place(UI("TimeEditor", panel, "Image"), 0, 250, 300, 300);
        var calendar = UI("Calendar", editor);
        for (int r = 1; r <= 6; r++)
        {
            var row = Place(UI("Row" + r, calendar), 0, 80 - 30 * r, 280, 25);
            for (int c = 1; c <= 7; c++) Place(Text(row, "CAL" + c, "").gameObject, -120 + 40 * (c - 1), 0, 35, 25);
        }
        var year = Place(HsTextButton("Year", editor, tc, "ShowYearList"), -60, 130);
        var month = Place(HsTextButton("Month", editor, tc, "ShowMonthList"), 60, 130);
        var timeText = Place(Text(editor, "TimeText", "").gameObject, 0, 105);
        var slider = Place(UI("TimeSlider", editor, "Slider"), 0, -130, 260, 20).GetComponent<Slider>();
        slider.minValue = 0; slider.maxValue = 86399; slider.wholeNumbers = true;
        var timing = (TimeSliderControl)Add(slider.gameObject, "TimeSliderControl", "TimeControl", tc, "Slide", slider, "Txt", Text(slider.gameObject, "Text", ""));
        slider.onValueChanged.AddListener(x => timing.SetTiming());
        Place(Button("Commit", editor, tc, "CommitTime", "Set Time"), -60, -160);
        Place(Button("Cancel", editor, tc, "CancelTimeEditor"), 60, -160);
        editor.SetActive(false);

        // Play, speed and range, shown while history plays.
        var playback = Place(UI("PlaybackControl", panel), 150, 30, 400, 30);
        var play = Place(Button("Play", playback, tc, "Play"), -150, 0, 40);
        var up = Place(Button("SpeedUp", playback, tc, "SpeedUp", ">>"), -100, 0, 40);
        var down = Place(Button("SlowDown", playback, tc, "SlowDown", "<<"), -50, 0, 40);
        var speed = Place(UI("SpeedDisplay", playback, "Image", "Button"), 50, 0, 120);
        Wire(speed.GetComponent<Button>().onClick, tc, "SelectSpeed");
        var speedText = Text(speed, "SpeedIndicator", "Paused");
        playback.SetActive(false);
        var range = Place(Button("RangeControl", panel, tc, "ShowSpanEditor", "Range"), 150, 0);
        range.SetActive(false);
        var span = Place(UI("SpanEditor", panel, "Image"), 150, 100, 300, 60);
        var spanTotal = Text(span, "SpanTotalLength", "");
        Place(Button("Add Hour", span, tc, "AddSpanTime", "+1 hr", "3600"), -100, -25, 50);
        Place(Button("Add Ten Minutes", span, tc, "AddSpanTime", "+10 min", "600"), -50, -25, 50);
        Place(Button("Deduct Ten Minutes", span, tc, "DeductSpanTime", "-10 min", "600"), 0, -25, 50);
        Place(Button("CommitRange", span, tc, "CommitRange", "Show Range"), 80, -25);
        span.SetActive(false);

        // The scrubber over a chosen time range, with its end labels and the hover time.
        var scroller = Place(UI("TimeScroller", panel), 150, -40, 400, 30);
        var ts = (TimeshiftUI)Add(scroller, "TimeshiftUI", "TCUI", tc);
        var scrub = Place(UI("Slider", scroller, "Image", "Slider"), 0, 0, 400, 20).GetComponent<Slider>();
        scrub.onValueChanged.AddListener(x => ts.SetTime());
        // The pointer over the scrubber shows the time under it.
        var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        enter.callback.AddListener(d => ts.InPreview());
        var exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
        exit.callback.AddListener(d => ts.LeftPreview());
        scroller.AddComponent<EventTrigger>().triggers.AddRange(new[] { enter, exit });
        var tip = Place(UI("Tip", scroller, "Image"), 0, 30, 150);
        Set(ts, "Slide", scrub, "Scale", Add(UI("Scale", scroller), "RawImage"), "Tooltip", Text(tip, "Tooltip", ""));
        tip.SetActive(false);
        scroller.SetActive(false);
        var spanA = Place(Text(panel, "SpanTextA", "").gameObject, -50, -65);
        var spanB = Place(Text(panel, "SpanTextB", "").gameObject, 350, -65);

        var profile = Place(Button("Profile", panel, tc, "ChooseContextA", "Live Data"), 300, 60);
        var compareProfile = Place(Button("CompareProfile", panel, tc, "ChooseContextB", "Live Data"), 300, 30);
        var menu = v.Canvas.transform.Find("Menu");
        var popup = v.Canvas.transform.Find("Popup Menu");
        Set(tc, "TimeEditor", editor, "CalendarBase", calendar, "YearButton", year, "MonthButton", month, "TimeText", timeText.GetComponent<Text>(), "TimeSlider", slider,
            "PlaybackControl", playback, "PlayButton", play.GetComponent<Image>(), "SpeedUpButton", up.GetComponent<Button>(), "SlowDownButton", down.GetComponent<Button>(),
            "SpeedDisplay", speed, "SpeedIndicator", speedText, "RangeControl", range, "SpanEditor", span, "SpanTotalLength", spanTotal,
            "StateText", state.GetComponent<Text>(), "SubStateText", sub.GetComponent<Text>(), "ComparisonTimeText", cmp.GetComponent<Text>(),
            "ComparisonTimeSubtitle", cmpSub.GetComponent<Text>(), "BufferOverlay", buffer, "TimeScroller", ts,
            "SpanTextA", spanA.GetComponent<Text>(), "SpanTextB", spanB.GetComponent<Text>(), "ProfileButton", profile, "CompareProfileButton", compareProfile,
            "PopupUI", popup != null ? popup.GetComponent<PopupListMenu>() : null, "PopupList", popup != null ? popup.GetComponent<PopupListMenu>() : null,
            "UISet", menu != null ? menu.GetComponent<ToggleSet>() : null);
        // The play menu's events and time ranges jump the time controls there.
        var playUI = menu != null ? menu.Find("Playback") : null;
        if (playUI != null) Set(playUI.GetComponent<PlayUI>(), "TimeControl", tc);
    }

    /// <summary>The beacon that slides along a recorded movement trail.</summary>
    static GameObject PrefabMotionBeaconPrefab()
    {
        var go = Obj("MotionBeaconPrefab", null, "MeshFilter", "MeshRenderer");
        var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        go.GetComponent<MeshFilter>().sharedMesh = sphere.GetComponent<MeshFilter>().sharedMesh;
        Object.DestroyImmediate(sphere);
        go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Beacon", color = new Color(1, 0.6f, 0, 1) };
        go.transform.localScale = Vector3.one * 0.5f;
        return go;
    }

    /// <summary>The main viewer with the older history engine and its date-range picker (opened by a button); recorded
    /// path motion is drawn as a trail.</summary>
    static void SceneDateRangeHistory()
    {
        MainViewer();
        var core = Player.Find("Core");
        Add(core, "HistoryPlayback", "HType", HistoryPlayback.HistoryType.playback);
        var picker = (Behaviour)Add(core, "DateRangeUI");
        picker.enabled = false;
        Place(Button("History Range", Player.Find("Canvas"), picker, "Show"), -300, -100);
    }

    /// <summary>A label beside an object showing one of its properties.</summary>
    static void HsLabel(GameObject go, string property, string label, float y)
    {
        var t = Obj(property, go, "TextMesh");
        t.transform.localPosition = new Vector3(0, y, 0);
        var tu = Add(t, "TextUpdateResponse", "Label", label, "TM", t.GetComponent<TextMesh>());
        Add(t, "BindingResponse", "IncomingProperty", "../" + property, "ComponentProperty", "Text", "Comp", tu, "Formatted", true);
    }

    /// <summary>
    /// Offline playback of a furnace run recorded to a file: R plays it onto the furnace's properties (the batch file
    /// c:\FENRIREL\Furnace\Furnace.bxml maps the file's columns to them), E/Q change speed, P pauses, the timeline seeks.
    /// </summary>
    static void SceneOfflinePlayback()
    {
        var core = Obj("Core", null, "DataCore", "InteractionSystem", "Escapable", "PropertyFlowManager");
        core.tag = "GameController";
        // The mode base shows A less B in differential colours; its legend stays hidden with no mode on.
        var legend = UI("Legend", UI("Canvas", null, "Canvas"));
        var row = UI("Template", legend);
        Text(row, "Text", "");
        row.SetActive(false);
        legend.SetActive(false);
        var aoe = (Behaviour)Add(core, "AOEEngine");
        aoe.enabled = false;
        Add(core, "DisplayModeBase", "DisplayModes", new DisplayModeInfo[0], "Legend", Add(legend, "DisplayModeLegend", "Template", row), "AOERenderer", aoe);
        var skin = ScriptableObject.CreateInstance<GUISkin>();
        skin.name = "History";
        skin.customStyles = new[] { new GUIStyle { name = "Timeline" } };
        Add(core, "PlaybackUI", "HistorySkin", skin, "TimelinePointerA", new Texture2D(10, 20) { name = "Pointer A" }, "TimelinePointerB", new Texture2D(10, 20) { name = "Pointer B" });
        var cam = Obj("Main Camera", null, "Camera", "AudioListener");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 5, -20);
        var furnace = Obj("Furnace", null);
        furnace.transform.position = new Vector3(0, 5, 0);
        var stove = Obj("Stove", null);
        stove.transform.position = new Vector3(-8, 4, 0);
        foreach (var p in new[] { new { Go = furnace, Name = "Temperature", Format = "{0:f0} °C" }, new { Go = furnace, Name = "Pressure", Format = "{0:f2} bar" }, new { Go = stove, Name = "Flow", Format = "{0:f0} Nm³/h" } })
        {
            var sv = p.Go.AddComponent<SharedVariable>();
            sv.Name = p.Name; sv.Value = "0"; sv.Format = p.Format;
            HsLabel(p.Go, p.Name, p.Name + " ", p.Go.GetComponents<SharedVariable>().Length);
        }
    }
}
