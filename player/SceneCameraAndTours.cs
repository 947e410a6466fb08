// Scene part: camera control (orbit rig, saved viewpoints, follow, first person), guidance, tours, the play menu, the
// popups and the intro; and the first-person training scene (objectives, evacuation drill, keypad help, audio).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>A primitive (mesh, renderer, collider) at pos with the given scale and colour.</summary>
    static GameObject Prim(string name, GameObject parent, PrimitiveType type, Vector3 pos, Vector3 scale, Color colour)
    {
        var go = GameObject.CreatePrimitive(type);
        go.name = name;
        // Without a parent, while roots exists, the object is made inactive and recorded there.
        // Callers that take it out of roots keep it inactive.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        else if (roots != null) { go.SetActive(false); roots.Add(go); }
        go.transform.localPosition = pos;
        go.transform.localScale = scale;
        // Each primitive gets its own Material named after it, so recolouring one leaves the
        // others alone.
        go.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = name, color = colour };
        return go;
    }

    /// <summary>
    /// Mono at 44100 Hz: 2.5 seconds gives 110250 samples, and the cast drops any fraction.
    /// </summary>
    static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false); }

    static Material LineMat(string name, Color c)
    {
        var m = new Material(Shader.Find("Particles/Additive")) { name = name };
        m.color = c;
        // The colour goes both to the main colour and to "_LineColor".
        m.SetColor("_LineColor", c);
        return m;
    }

    /// <summary>The ground that the first-person walker and the guidance stand on, on the environment layer (8) they look for;
    /// IgnorePosition keeps it out of the camera's framing of "everything", which would otherwise frame the ground, not the site.</summary>
    static GameObject Floor()
    {
        // Centred at -0.1 and 0.2 thick, so the top face is at y 0; it is 100 by 100 units around
        // the origin.
        var floor = Prim("Floor", null, PrimitiveType.Cube, new Vector3(0, -0.1f, 0), new Vector3(100, 0.2f, 100), Color.grey);
        // Layer 8 is the bit in the 1 << 8 (256) masks given to PlayerGuidance and OrbitalCamera.
        floor.layer = 8;
        Add(floor, "IgnorePosition");
        return floor;
    }

    /// <summary>The first-person player: controller, motor, walking control, step sounds and a head camera.</summary>
    static GameObject FirstPersonPlayer(GameObject parent, Vector3 at)
    {
        var player = Obj("Player", parent, "CharacterController", "CharacterMotor", "AudioSource", "Animation");
        player.transform.position = at;
        // Center 0.9 and height 1.8 make the capsule run from the player's position up to 1.8,
        // with the head camera at 1.6.
        Set(player.GetComponent<CharacterController>(), "center", new Vector3(0, 0.9f, 0), "height", 1.8f);
        var head = Obj("Head", player, "Camera", "VEMouseUI");
        head.tag = "MainCamera";
        head.transform.localPosition = new Vector3(0, 1.6f, 0);
        var hand = Prim("Torch", head, PrimitiveType.Cube, Vector3.zero, new Vector3(0.1f, 0.1f, 0.3f), Color.yellow);
        Object.DestroyImmediate(hand.GetComponent<Collider>());
        Add(hand, "PointForwards");
        Add(player, "CameraAndMovement", "RedirectY", head);
        Add(player, "StepEffects", "TargetCamera", head.GetComponent<Camera>(), "StepSounds", Clip("Footsteps", 2.5f), "Source", player.GetComponent<AudioSource>());
        // The operating motion that interactions play on the player.
        var operate = new AnimationClip { name = "Operate", legacy = true };
        // legacy is needed for a clip played by the Animation component. The path "Head" is
        // relative to the player, so it drives the head child, pitching it from 0 to 20 degrees
        // over 1.5 seconds.
        operate.SetCurve("Head", typeof(Transform), "localEulerAngles.x", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1.5f, 20)));
        // SceneTraining fetches this clip again by the name "Operate" to add its events.
        player.GetComponent<Animation>().AddClip(operate, "Operate");
        return player;
    }

    /// <summary>A popup list menu (PopupListMenu) with its heading, scrolling content and button template.</summary>
    static PopupListMenu PopupMenu(GameObject canvas)
    {
        var root = UI("Popup Menu", canvas);
        var panel = UI("Panel", root, "Image");
        Text(panel, "Heading", "");
        var content = UI("Content", UI("Scroll", panel, "ScrollRect"));
        var template = UI("StyleButton", content, "Image", "Button");
        Text(template, "Name", "");
        var bar = UI("Scrollbar", panel, "Scrollbar");
        // The button template is registered as ListItem, and its own PopupMenuButton is added next
        // because it needs this menu.
        var menu = (PopupListMenu)Add(root, "PopupListMenu", "Panel", panel, "Canvas", canvas, "ScrollBar", bar, "ListItem", template);
        Add(template, "PopupMenuButton", "Menu", menu);
        Wire(template.GetComponent<Button>().onClick, template.GetComponent<PopupMenuButton>(), "ButtonPressed");
        // The popup starts hidden. PopupText and PopupConfirmation below do the same.
        root.SetActive(false);
        return menu;
    }

    static PopupTextEntry PopupText(GameObject canvas)
    {
        var root = UI("Popup Text", canvas);
        var panel = UI("Panel", root, "Image");
        Text(panel, "Heading", "");
        var field = UI("Entry", panel, "Image", "InputField");
        var input = field.GetComponent<InputField>();
        input.placeholder = Text(field, "Placeholder", "");
        input.textComponent = Text(field, "Text", "");
        var popup = (PopupTextEntry)Add(root, "PopupTextEntry", "EntryField", input, "Panel", panel, "Canvas", canvas);
        Button("Commit", panel, popup, "Commit", "OK");
        Button("Cancel", panel, popup, "Cancel");
        root.SetActive(false);
        return popup;
    }

    static PopupConfirm PopupConfirmation(GameObject canvas)
    {
        var root = UI("Popup Confirm", canvas);
        var panel = UI("Panel", root, "Image");
        Text(panel, "Heading", "");
        var popup = (PopupConfirm)Add(root, "PopupConfirm", "Panel", panel, "Canvas", canvas);
        Button("Commit", panel, popup, "Commit", "Yes");
        Button("Cancel", panel, popup, "Cancel", "No");
        root.SetActive(false);
        return popup;
    }

    /// <summary>The panel that EditorMode fills with keypad hints: a text and one highlight image a key group.</summary>
    static GameObject KeypadHelp(GameObject canvas)
    {
        var help = UI("Keypad Help", canvas);
        Place(help, -150, 100, 260, 120);
        var text = Text(help, "Hint", "");
        // One image for each key group, named after it; these names are what the panel holds.
        foreach (var k in new[] { "82", "46", "50", "PM", "93", "71" }) UI(k, help, "Image");
        Add(help, "Instructionator", "Texter", text, "InactiveColor", new Color(1, 1, 1, 0.2f), "ActiveColor", new Color(0.2f, 0.8f, 1f, 1f));
        // Starts hidden. The asset editor looks it up by the name "Keypad Help", so a rename
        // breaks that lookup.
        help.SetActive(false);
        return help;
    }

    static partial void CameraAndTours(Viewer v)
    {
        var core = v.Core;
        Add(core, "ARDIServer", "Passive", true);
        Add(core, "Escapable");
        Add(core, "ControlSystem");
        Add(core, "ScriptSystemUI", "Skin", Skin("Tours"));
        // The managers that tour steps reach through the core.
        foreach (var c in new[] { "FaderSystem", "ShowTagged", "SearchIndex", "RelationshipVis", "FilterSystem", "PinSet", "InteractionSystem", "VariableSmoother", "AlarmManager", "DisplayModeBase" }) Add(core, c);
        // The mask 1 << 8 picks only the Floor's layer as ground for the route.
        Add(core, "PlayerGuidance", "LineMaterial", LineMat("Route", new Color(0.2f, 1f, 0.3f, 1f)), "TerminatorSize", 5f, "MovementSpeed", 2.5f, "GroundPointDetectionMask", (LayerMask)(1 << 8));
        Floor();
        // The tour scene gives no exits or drill objects here; SceneTraining fills them in.
        Add(core, "EvacuationPoints", "EvacPoints", new Transform[0], "VisibleDuringEvac", new GameObject[0], "EvacSound", Clip("Evacuation Siren", 3f), "EvacLoop", true);
        Add(core, "IntroDisplay");
        // IntroDisplay shows "Plant Rules" again after the walkthrough.
        if (Player.Find("Plant Rules") == null) Obj("Plant Rules", null);

        // The orbit rig: OrbitalCamera moves the pivot, the main camera is its child. Its pitch limits take in the
        // tours' views from above and below (pitch 90 and -90), which Sync would otherwise wrap to maximumY.
        var canvas = v.Canvas;
        var reticle = UI("Flight Reticle", canvas, "Image");
        Place(reticle, 0, 0, 32, 32);
        // The same layer 8 mask as guidance; the pitch range is explained above.
        var orbit = Add(v.Pivot, "OrbitalCamera", "Movement", OrbitalCamera.OrbitMovement.Free, "FlightReticle", reticle.GetComponent<Image>(), "Layer", (LayerMask)(1 << 8),
            "minimumY", -90f, "maximumY", 90f);
        Add(v.Camera, "VEMouseUI");
        var halo = Prim("Locked Halo", null, PrimitiveType.Cylinder, Vector3.zero, new Vector3(2, 0.05f, 2), new Color(0.3f, 0.6f, 1f, 0.3f));
        Object.DestroyImmediate(halo.GetComponent<Collider>());
        Add(halo, "Animator"); Add(halo, "AutoRotation");
        // Prim left the halo inactive; out of roots it stays so, and it goes to PerspectiveUI as
        // LockedHalo below.
        roots.Remove(halo);

        // The side menu: a toggle set over the Camera and Playback panels.
        var menu = UI("Menu", canvas, "ToggleSet");
        Place(menu, -560, 0, 150, 400);
        var toggles = (ToggleSet)Add(menu, "ToggleSet");
        // The "Camera" and "Playback" arguments must match the ToggleButton names set on toggles
        // further down.
        var camButton = Button("Camera Button", menu, toggles, "ToggleTo", "Camera", "Camera");
        var playButton = Button("Play Button", menu, toggles, "ToggleTo", "Playback", "Playback");

        var popupMenu = PopupMenu(canvas);
        var popupText = PopupText(canvas);
        var popupConfirm = PopupConfirmation(canvas);

        // Camera panel (PerspectiveUI).
        var camPanel = UI("Camera", menu, "Animator", "TiltWindow");
        Place(camPanel, 160, 0, 240, 400);
        var persp = (PerspectiveUI)Add(camPanel, "PerspectiveUI");
        var mode = Button("Movement Mode", camPanel, persp, "ToggleMovementMode", "Flight");
        var views = UI("Views", camPanel);
        GameObject lockButton = null, selected = null;
        // Each row is button name, ObjectName, Orientation and label; "Top View" reuses
        // "everything" with the orientation "above".
        foreach (var p in new[] { new[] { "Lock", "LOCK", "", "Not Following" }, new[] { "Point At Selected", "selected", "", "Selected" }, new[] { "View Everything", "everything", "", "Everything" }, new[] { "Top View", "everything", "above", "Top" } })
        {
            var b = UI(p[0], views, "Image", "Button");
            Text(b, "Text", p[3]);
            var up = Add(b, "UIPerspective", "PUI", persp, "ObjectName", p[1], "Orientation", p[2]);
            Wire(b.GetComponent<Button>().onClick, up, "Activate");
            // The Lock and Selected buttons are remembered for PerspectiveUI; without those rows
            // they stay null and the Set below throws.
            if (p[1] == "LOCK") lockButton = b;
            if (p[1] == "selected") selected = b;
        }
        var cams = UI("Cameras", camPanel);
        Place(cams, 0, -150, 220, 40);
        var save = Button("Save", cams, persp, "SaveCamera", "Save View");
        Place(save, 0, 0, 180, 25);
        var choose = UI("Camera Choose", cams, "Image", "Button");
        Place(choose, -20, -30, 160, 25);
        Text(choose, "Text", "");
        Wire(choose.GetComponent<Button>().onClick, Add(choose, "PerspectiveCamera", "UI", persp), "SwitchToCamera");
        // Both camera buttons are hidden templates, each with a PerspectiveCamera whose click
        // calls SwitchToCamera or EraseCamera.
        choose.SetActive(false);
        var del = UI("Camera Delete", cams, "Image", "Button");
        Place(del, 80, -30, 25, 25);
        Text(del, "Text", "x");
        Wire(del.GetComponent<Button>().onClick, Add(del, "PerspectiveCamera", "UI", persp), "EraseCamera");
        del.SetActive(false);
        // MovementModeText needs a child named "Text" under the mode button; if it is missing,
        // Find returns null and GetComponent throws.
        Set(persp, "ScrollRegion", views, "PopupUI", popupMenu, "PopupText", popupText, "PopupConf", popupConfirm,
            "SelectedObject", selected.GetComponent<Button>(), "LockButton", lockButton.GetComponent<Button>(), "SaveCamButton", save.GetComponent<Button>(),
            "CameraPivot", v.Pivot, "CameraChooseButton", choose, "CameraDelButton", del, "LockedHalo", halo,
            "MovementModeText", mode.transform.Find("Text").GetComponent<Text>());
        // Set only after persp is built, since OrbitalCamera and PerspectiveUI refer to each
        // other.
        Set(orbit, "PerspUI", persp);

        // Play menu (PlayUI): media, time ranges and events.
        var playPanel = UI("Playback", menu, "Animator");
        Place(playPanel, 160, 0, 240, 400);
        var play = (PlayUI)Add(playPanel, "PlayUI");
        var search = UI("Search", playPanel, "Image", "InputField");
        search.GetComponent<InputField>().textComponent = Text(search, "Text", "");
        // Every edit of the search text makes PlayUI refresh its list.
        search.GetComponent<InputField>().onValueChanged.AddListener(s => play.Updated());
        var modes = new Dictionary<string, GameObject>();
        // Each mode button calls ChangeMode with its own name; the dictionary keys feed the Set
        // below.
        foreach (var m in new[] { "Media", "Time", "Event" }) modes[m] = Button(m + " Button", playPanel, play, "ChangeMode", m, m);
        var content = UI("Content", UI("List", playPanel, "ScrollRect"));
        var item = UI("Item", content, "Image", "Button");
        Text(item, "FullName", "");
        UI("Icon", item, "Image");
        Wire(item.GetComponent<Button>().onClick, Add(item, "UIPlayButton"), "Activate");
        // The list row and the time range are hidden templates for PlayUI.
        item.SetActive(false);
        var range = UI("Range", content);
        range.SetActive(false);
        var poi = Obj("Site Overview", null, "PointOfInterest");
        // A viewpoint 40 up and 40 back, pitched 45 degrees down at the origin; the Camera
        // playlist entry points to it.
        poi.transform.position = new Vector3(0, 40, -40);
        poi.transform.rotation = Quaternion.Euler(45, 0, 0);
        var poiLabel = Obj("Label", poi, "TextMesh", "MeshRenderer", "WatchCamera");
        poiLabel.GetComponent<TextMesh>().text = "Site Overview";
        // With no Builder in the scene, PlayUI gets null.
        var builder = Player.Find("Builder");
        // The two web entries build their URLs from Server, which --server sets.
        Set(play, "VMButton", item, "TimeFrameButton", range, "SearchIn", search.GetComponent<InputField>(), "PopupUI", popupMenu,
            "MediaButton", modes["Media"], "TimeButton", modes["Time"], "EventButton", modes["Event"],
            "Builder", builder != null ? builder.GetComponent<OptimisedEnvBuild>() : null,
            "Video", Sprite.Create(new Texture2D(2, 2) { name = "Video" }, new Rect(0, 0, 2, 2), Vector2.zero),
            "Script", Sprite.Create(new Texture2D(2, 2) { name = "Script" }, new Rect(0, 0, 2, 2), Vector2.zero),
            "Cam", Sprite.Create(new Texture2D(2, 2) { name = "Camera" }, new Rect(0, 0, 2, 2), Vector2.zero),
            "Link", Sprite.Create(new Texture2D(2, 2) { name = "Link" }, new Rect(0, 0, 2, 2), Vector2.zero),
            "Playlist", new List<PlayUI.PlayListItem> {
                new PlayUI.PlayListItem { Name = "Site Tour", ItemType = PlayUI.PlayListItem.PlayListItemType.Script, File = "sitetour", Folder = "Tours" },
                new PlayUI.PlayListItem { Name = "Introduction", ItemType = PlayUI.PlayListItem.PlayListItemType.Script, File = "http://" + Server + "/media/scripts/intro.xml" },
                new PlayUI.PlayListItem { Name = "Site Overview", ItemType = PlayUI.PlayListItem.PlayListItemType.Camera, Instance = poi },
                new PlayUI.PlayListItem { Name = "Plant Intro Movie", ItemType = PlayUI.PlayListItem.PlayListItemType.Movie, File = "IxneViaIntro.ogv" },
                new PlayUI.PlayListItem { Name = "Dashboard", ItemType = PlayUI.PlayListItem.PlayListItemType.WebLink, File = "http://" + Server + "/dashboard/1" } });
        // These names must match the ToggleTo arguments on the two menu buttons.
        Set(toggles, "Toggles", new[] {
            new ToggleSet.ToggleButton { Name = "Camera", UIElement = persp, Img = camButton.GetComponent<Image>() },
            new ToggleSet.ToggleButton { Name = "Playback", UIElement = play, Img = playButton.GetComponent<Image>() } });

        // Alarm bar (alarm choices fly to first person or guide the walker; it stays up in first person) and the first-person
        // player for CamTransition.
        Add(core, "AugmentedUI", "Skin", Skin("Bar", "Alarms", "Movies", "ViewModes"),
            "MappingSkin", Skin("Mapping", "ChoiceButton", "GuideButton", "WalkButton", "TeleportButton", "SelectButton"),
            "Playlist", new[] { new AugmentedUI.PlayListItem { Name = "Site Tour", ItemType = AugmentedUI.PlayListItem.PlayListItemType.Script, File = "sitetour", Folder = "Tours" } });
        // Built before CamTransition because its head is Camera2.
        var fp = FirstPersonPlayer(null, Vector3.zero);
        var transition = Add(core, "CamTransition", "Camera1", v.Camera, "Camera2", fp.transform.Find("Head").gameObject);
        Add(v.Camera, "OrbitalUI", "TransitioningCamera", transition);
        fp.SetActive(false);
        // Made inactive and taken out of roots so the player starts off; the orbit camera is
        // Camera1.
        roots.Remove(fp);

        KeypadHelp(canvas);
    }

    /// <summary>First-person training: walk to a valve and operate it, an objectives checklist, an evacuation drill
    /// to the nearest exit, and a spoken briefing.</summary>
    static void SceneTraining()
    {
        var core = Obj("Core", null, "DataCore", "ControlSystem", "Escapable", "InteractionSystem", "AlarmManager");
        core.tag = "GameController";
        Add(core, "ARDIServer", "Passive", true);
        Add(core, "ScriptSystemUI", "Skin", Skin("Tours"));
        Add(core, "PlayerGuidance", "LineMaterial", LineMat("Route", new Color(0.2f, 1f, 0.3f, 1f)), "TerminatorSize", 5f, "MovementSpeed", 2.5f, "GroundPointDetectionMask", (LayerMask)(1 << 8));
        Floor();
        // The start at (0, 0, -10) is 40 from Exit North at z 30 and 25 from Exit South at (-20,
        // 0, -25), so the south exit is the nearer one.
        var player = FirstPersonPlayer(null, new Vector3(0, 0, -10));
        Add(player, "AnimationAudio");
        // The operating motion squeaks the valve and, at its end, sets the valve open.
        var clip = player.GetComponent<Animation>().GetClip("Operate");
        clip.AddEvent(new AnimationEvent { time = 0.2f, functionName = "PlaySound", objectReferenceParameter = Clip("Valve Squeak", 0.8f) });
        // The event fires at 1.4 s, before the 1.5 s head motion ends. "Valve V-1.Open" must match
        // the valve's name, its SharedVariable "Open" and the objective's ConditionProperty, and 1
        // its ConditionValue.
        clip.AddEvent(new AnimationEvent { time = 1.4f, functionName = "SetProperty", stringParameter = "Valve V-1.Open|1" });

        var valve = Prim("Valve V-1", null, PrimitiveType.Cylinder, new Vector3(4, 1, 0), new Vector3(0.5f, 0.5f, 0.5f), Color.red);
        Add(valve, "Identity", "Name", "Valve V-1");
        // Starts at "0", so the objective begins incomplete.
        Add(valve, "SharedVariable", "Name", "Open", "Value", "0");
        // The player is placed at x 3, one unit short of the valve at x 4, turned 90 degrees to
        // face +X toward it.
        Add(valve, "PlayerAnimationInteraction", "Name", "Operate", "On", player, "Clip", clip, "StartingPosition", new Vector3(3, 0, 0),
            "StartingRotation", Quaternion.Euler(0, 90, 0), "CameraStartingRotation", Quaternion.Euler(10, 0, 0));
        var label = Obj("Label", valve, "TextMesh", "MeshRenderer", "WatchCamera");
        label.transform.localPosition = new Vector3(0, 2, 0);
        label.GetComponent<TextMesh>().text = "Valve V-1";

        Add(Obj("Objectives", null), "Objective", "Heading", "Valve Drill", "Skin", Skin("Objectives", "Header", "Incomplete", "Complete"),
            "DefaultShader", Shader.Find("Custom/Objective"), "DefaultColour", Color.yellow,
            "Objectives", new[] { new ObjectiveElement { Name = "Open Valve V-1", ConditionProperty = "Valve V-1.Open", ConditionValue = "1", Target = valve, Sequence = 1 } });

        // Exits and the signs that show during the drill.
        var exits = new List<Transform>();
        var signs = Obj("Exit Signs", null);
        foreach (var e in new[] { new Vector3(0, 0, 30), new Vector3(-20, 0, -25) })
        {
            // The name follows the sign of z: z 30 is north, z -25 is south.
            var exit = Obj(e.z > 0 ? "Exit North" : "Exit South", null);
            exit.transform.position = e;
            exits.Add(exit.transform);
            var sign = Obj("Sign " + exit.name, signs, "TextMesh", "MeshRenderer", "SymetricalBillboard", "ProxAlpha");
            sign.transform.position = e + Vector3.up * 2.5f;
            sign.GetComponent<TextMesh>().text = "EXIT";
            sign.GetComponent<MeshRenderer>().sharedMaterial = LineMat("Exit Sign", new Color(0.1f, 1f, 0.1f, 1f));
            Set(sign.GetComponent<ProxAlpha>(), "Min", 10f, "Max", 40f);
        }
        // The signs start hidden and stay out of roots; they go to EvacuationPoints as
        // VisibleDuringEvac.
        signs.SetActive(false);
        roots.Remove(signs);
        Add(core, "EvacuationPoints", "EvacPoints", exits.ToArray(), "VisibleDuringEvac", new[] { signs }, "EvacSound", Clip("Evacuation Siren", 3f), "EvacLoop", true);

        var canvas = UI("Canvas", null, "Canvas", "CanvasScaler", "GraphicRaycaster");
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        Obj("EventSystem", null, "EventSystem");
        var drill = UI("Fire Drill", canvas, "Image", "Button");
        Text(drill, "Text", "Fire Drill");
        Wire(drill.GetComponent<Button>().onClick, Add(drill, "URLButton", "URL", "%<evacuate/>"), "OpenURL");
        var briefing = UI("Briefing", canvas, "Image", "Button", "TiltWindow");
        Text(briefing, "Text", "Briefing");
        Wire(briefing.GetComponent<Button>().onClick, Add(briefing, "AudioSequencePlayer", "Clips", new[] { Clip("Briefing 1", 2f), Clip("Briefing 2", 1.5f), Clip("Briefing 3", 1f) }), "PlaySequence");
        // This also builds the hint panel that EditorMode finds by name.
        KeypadHelp(canvas);
    }
}
