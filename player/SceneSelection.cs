// Scene part: selecting assets (mouse selection and the quick-view panel), fading, filters, the relationship walker,
// search, pins, the asset browser and the side-menu panels; and the levels scene (LevelUI).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>A text that is also a button calling method on its own script (a list row's name or value).</summary>
    static GameObject TextButton(string name, GameObject parent, string script, string method)
    {
        var go = UI(name, parent, "Text", "Button");
        Wire(go.GetComponent<Button>().onClick, Add(go, script), method);
        return go;
    }

    /// <summary>One more panel of the side menu (the ToggleSet that CameraAndTours makes), with its button.</summary>
    static void MenuPanel(ToggleSet menu, string name, UITransition panel, float y)
    {
        var b = Button(name + " Button", menu.gameObject, menu, "ToggleTo", name, name);
        Place(b, 0, y, 140, 30);
        var list = new List<ToggleSet.ToggleButton>(menu.Toggles ?? new ToggleSet.ToggleButton[0]);
        list.Add(new ToggleSet.ToggleButton { Name = name, UIElement = panel, Img = b.GetComponent<Image>() });
        menu.Toggles = list.ToArray();
    }

    /// <summary>The quick-view panel that VEMouseUI copies for the selected asset: three tabs of rows and the tab buttons.</summary>
    static NewUIMode QuickView(GameObject canvas)
    {
        var qv = UI("QuickView", canvas);
        Place(qv, 300, 100, 200, 200);
        var mode = (NewUIMode)Add(qv, "NewUIMode");
        var tabs = new List<GameObject>();
        foreach (var tab in new[] { "Values", "Actions", "RelList" })
        {
            var t = UI(tab, qv);
            UI("Background", t, "Image");
            UI("Scrollbar", t, "Scrollbar").SetActive(false);
            var row = UI("SinglePoint", UI("ScrollRegion", t));
            Place(row, 0, -30, 200, 25);
            Place(TextButton("PointName", row, "URLButton", "OpenURL"), -50, 0, 100, 25);
            var value = TextButton("PointValue", row, "PinButton", "PinToggle");
            Place(value, 50, 0, 100, 25);
            Add(value, "URLButton");
            tabs.Add(t);
        }
        Set(mode, "Values", tabs[0], "Actions", tabs[1], "RelList", tabs[2]);
        float x = -80;
        foreach (var m in new[] { "Values", "Actions", "Relationships", "Dashboard", "Close" })
        {
            Place(Button(m + " Button", qv, mode, "ChangeUIMode", m, m), x, 0, 40, 20);
            x += 40;
        }
        qv.SetActive(false);
        return mode;
    }

    /// <summary>A list panel under the canvas with one row template: a button calling method on the row's own script.</summary>
    static GameObject ListPanel(string name, GameObject canvas, string script, string method, out GameObject template)
    {
        var panel = UI(name, canvas, "Image");
        template = UI("Row", panel, "Image", "Button");
        Place(template, 0, -20, 180, 25);
        Text(template, "Text", "");
        Wire(template.GetComponent<Button>().onClick, Add(template, script), method);
        return panel;
    }

    /// <summary>The search panel: a text field, the results list (row template: UISearchButton) and the confirm popup.</summary>
    static void SearchPanel(GameObject menu, GameObject canvas, Component builder)
    {
        var panel = UI("Search", menu, "Animator");
        Place(panel, 160, 0, 240, 400);
        var search = (SearchUI)Add(panel, "SearchUI");
        var field = (InputField)Add(UI("SearchField", panel, "Image"), "InputField");
        field.textComponent = Text(field.gameObject, "Text", "");
        field.onValueChanged.AddListener(s => search.Updated());
        var content = UI("Content", UI("ScrollRect", panel, "ScrollRect"));
        var row = UI("Result", content, "Image", "Button");
        Place(row, 0, -20, 220, 40);
        Text(row, "Path", "");
        Text(row, "FullName", "");
        Wire(row.GetComponent<Button>().onClick, Add(row, "UISearchButton", "Parent", search), "Activate");
        var popup = canvas.transform.Find("Popup Confirm");
        Set(search, "ToDuplicate", row, "SearchIn", field, "Builder", builder, "POC", popup != null ? popup.GetComponent<PopupConfirm>() : null);
    }

    /// <summary>PinnedUI: the values pinned from the quick-view panel, rows from a measurement and an enumeration template.</summary>
    static void PinnedPanel(GameObject menu, ToggleSet toggles)
    {
        var panel = UI("Pins", menu, "Animator");
        Place(panel, 160, 0, 240, 400);
        var bg = UI("Background", panel, "Image");
        var content = UI("Content", UI("Scroll", bg, "ScrollRect"));
        var templates = new List<GameObject>();
        foreach (var kind in new[] { "Measurement", "Enumeration" })
        {
            var row = UI(kind, content, "Image");
            Place(row, 0, -25, 220, 40);
            Place(TextButton("Name", row, "PinButton", "PinToggle"), -60, 0, 100, 20);
            Place(TextButton("Location", row, "URLButton", "OpenURL"), -60, -20, 100, 20);
            Place(TextButton("Value", row, "URLButton", "OpenURL"), 60, 0, 100, 20);
            // PinnedUI reads the texts of its copies before it shows them: the templates stay active, and empty.
            templates.Add(row);
        }
        Add(panel, "PinnedUI", "MeasurementButton", templates[0], "EnumButton", templates[1], "Toggle", toggles, "BG", bg,
            "AlarmButton", UI("Alarm", panel, "Image").GetComponent<Image>());
    }

    /// <summary>PinList: readings pinned by PinThis buttons, each row subscribed to the live-data service; one quick pin button.</summary>
    static void PinListPanel(GameObject menu, ToggleSet toggles)
    {
        var panel = UI("Pin List", menu, "Animator");
        Place(panel, 160, 0, 240, 400);
        var interior = UI("Interior", UI("ScrollList", panel, "ScrollRect"));
        var row = UI("Reading", interior, "Image");
        Place(row, 0, -30, 220, 50);
        Text(row, "FieldName", "");
        // The reading shows the "Value" property that PinList puts on this object and feeds from the live-data service.
        var value = Text(row, "Value", "");
        Add(value.gameObject, "BindingResponse", "IncomingProperty", "Value", "ComponentProperty", "text", "Comp", value, "Formatted", true);
        var info = UI("InfoButton", row, "Image", "Button");
        Text(info, "Text", "x");
        Wire(info.GetComponent<Button>().onClick, Add(info, "PinThis"), "UnpinProperty");
        UI("RescanButton", row, "Image");
        Add(panel, "PinList", "ToDuplicate", row, "Toggles", toggles);
        // A reading the site's operators watch: the feed tank level.
        var pin = UI("Pin Tank Level", panel, "Image", "Button");
        Place(pin, 0, 180, 220, 25);
        Text(pin, "Text", "Pin Feed Tank T-101 Level");
        Wire(pin.GetComponent<Button>().onClick, Add(pin, "PinThis", "Code", "2:2:measurement", "PropertyName", "Feed Tank T-101 Level",
            "Format", "{0:0.0} %", "ARDIID", "2"), "PinProperty");
    }

    static partial void Selection(Viewer v)
    {
        var core = v.Core;
        var canvas = v.Canvas;
        foreach (var c in new[] { "Escapable", "SearchIndex", "ShowTagged", "RelationshipPathCollection", "InteractionSystem", "PinSet", "AlertOverlayCamera" }) Add(core, c);
        Add(core, "FaderSystem", "DefaultShader", Shader.Find("Legacy Shaders/Transparent/Diffuse"), "DefaultAlphaColour", "_Color", "SafeLayer", 13);
        var skin = Skin("Relationships", "Heading", "NumberPoint", "Desc");
        Add(core, "RelationshipDetails", "Skin", skin, "Namespaces", new string[0]);

        // The side menu of CameraAndTours; the walker's list takes its place while it runs.
        var menuObj = canvas.transform.Find("Menu");
        var menu = menuObj != null ? menuObj.GetComponent<ToggleSet>() : (ToggleSet)Add(UI("Menu", canvas), "ToggleSet");
        GameObject template;
        var relList = ListPanel("Relationship List", canvas, "RelModeButton", "ShowAsset", out template);
        Place(relList, -560, 0, 200, 400);
        Add(relList, "RelationshipList", "Template", template);
        relList.SetActive(false);
        var line = new Material(Shader.Find("Custom/Relationship")) { name = "Relationship Line" };
        Add(core, "RelationshipVis", "RelList", relList.GetComponent<RelationshipList>(), "Sidebar", menu.gameObject, "LineMaterial", line,
            "Links", new List<GameObject>(), "Skin", skin);

        var filters = ListPanel("Filters", canvas, "UIFilterButton", "Click", out template);
        Place(filters, 0, 250, 200, 100);
        Add(filters, "FilterUI", "Template", template);
        filters.SetActive(false);
        Add(core, "FilterSystem", "FilterUIControl", filters, "Toggler", menu);

        // Selection on the main camera; SearchUI reaches the camera panel (PerspectiveUI) through ControlledBy.
        Add(v.Camera, "VEMouseUI", "QuickView", QuickView(canvas));
        var persp = menu.GetComponentInChildren<PerspectiveUI>(true);
        Add(v.Camera, "ControlledBy", "Obj", persp != null ? persp.gameObject : null);
        Add(v.Camera, "PinUI");
        ((Behaviour)Add(v.Camera, "AssetPlacementUI")).enabled = false;

        var builder = Player.Find("Builder");
        var optimised = builder != null ? builder.GetComponent<OptimisedEnvBuild>() : null;
        SearchPanel(menu.gameObject, canvas, optimised);
        PinnedPanel(menu.gameObject, menu);
        PinListPanel(menu.gameObject, menu);
        float y = -100;
        foreach (var p in new[] { "Search", "Pins", "Pin List" })
        {
            MenuPanel(menu, p, menu.transform.Find(p).GetComponent<UITransition>(), y);
            y -= 35;
        }

        // The asset browser chooses the asset the environment is built around.
        var browser = UI("Asset Browser", canvas, "Animator");
        Place(browser, 0, 0, 300, 400);
        var assets = UI("Assets", UI("Scroll", browser, "ScrollRect"));
        var row = UI("AssetButton", assets, "Image", "Button");
        Place(row, 0, -25, 280, 40);
        Text(row, "Text", "");
        Wire(row.GetComponent<Button>().onClick, Add(row, "UIAssetButton"), "SelectAsset");
        var ab = Add(browser, "AssetBrowser", "Builder", optimised, "AssetList", assets, "AssetButton", row);
        Place(Button("Browse Assets", canvas, ab, "OpenUI", "Assets"), -560, -250, 140, 30);
    }

    /// <summary>A three-storey building with the level panel: solo a level or hide it, each level slides away when hidden.</summary>
    static void SceneLevels()
    {
        var core = Obj("Core", null, "DataCore", "Escapable");
        core.tag = "GameController";
        var cam = Obj("Main Camera", Obj("Camera Pivot", null), "Camera", "AudioListener");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 8, -30);
        var canvas = UI("Canvas", null, "Canvas", "CanvasScaler", "GraphicRaycaster");
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        Obj("EventSystem", null, "EventSystem");
        var panel = UI("Levels", canvas, "Animator");
        Place(panel, -500, 200, 200, 60);
        var ui = (LevelUI)Add(panel, "LevelUI", "OpenByDefault", true, "Floorplans", true);
        var solo = Button("Solo", panel, null, null, "", null);
        var mute = Button("Mute", panel, null, null, "<", null);
        Place(solo, -20, -20, 140, 25);
        Place(mute, 80, -20, 25, 25);
        Wire(solo.GetComponent<Button>().onClick, Add(solo, "LevelUIButton", "UI", ui), "SoloLevel");
        Wire(mute.GetComponent<Button>().onClick, Add(mute, "LevelUIButton", "UI", ui), "MuteLevel");
        solo.SetActive(false);
        mute.SetActive(false);
        Set(ui, "ScrollPanel", panel, "SoloButton", solo, "MuteButton", mute, "TotalTravel", 20f);
        var building = Obj("Building", null);
        foreach (var n in new[] { "Ground Floor", "First Floor", "Second Floor" })
        {
            var level = Obj(n, building, "MeshFilter", "MeshRenderer", "BoxCollider");
            level.transform.localPosition = new Vector3(0, building.transform.childCount * 4 - 4, 0);
            level.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Legacy Shaders/Transparent/Diffuse")) { name = n, color = Color.green };
            // LevelUI has no other caller that fills its list: the scene hands it the levels.
            ui.AddLevel(level, n);
        }
    }
}
