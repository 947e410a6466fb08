using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Managing escape keys.
/// </summary>
public class Escapable : MonoBehaviour
{
    public static Escapable Esc; // Everything will access this instance so we can just go with static stuff
    public EscapeOptions OnLastEscape; // What to do if we press Escape and there's nothing left to run?
    public string SceneName = string.Empty; // The scene to load if OnLastEscape = gotoscene

    public Texture2D EscButtonTexture; // Set me for an on-screen Escape button (useful for touch screens)

    /// <summary>
    /// Each entry pairs an action with an optional key; the last entry in the list is the one the
    /// next Escape runs.
    /// </summary>
    List<Escaper> Actions = new List<Escaper>();
    /// <summary>
    /// Starts at -1 so the first press always passes the 0.1 second gap check in Update.
    /// </summary>
    float LastEscape = -1; // Used to prevent double-trigger
    private static List<GameObject> UILayers = new List<GameObject>(); // GameObjects representing different layers of UI being displayed
    public static string EscapeKey = string.Empty;

    void Start()
    {
        Esc = this; // Register ourselves as the global Escapable instance
    }

    /// <summary>
    /// Compares against the last layer only; calling it while UILayers is empty throws because the
    /// index becomes -1.
    /// </summary>
    private static bool IsActiveUILayer(GameObject G)
    {
        if (G == UILayers[UILayers.Count - 1])
            return true;
        return false;
    }

    private static void AddUILayer(GameObject G)
    {
        UILayers.Add(G);
    }

    private static void RemoveUILayer(GameObject G)
    {
        UILayers.Remove(G);
    }

    /// <summary>
    /// Add a new action to the escape queue
    /// </summary>
    public static void AddEscapable(EscapableAction Act, string Key)
    {
        Escaper e = new Escaper();
        e.Action = Act;
        e.Key = Key;
        Esc.Actions.Add(e);
    }

    /// <summary>
    /// Add a new action to the escape queue, removing any instances of this action first.
    /// </summary>
    public static void AddEscapable(EscapableAction Act, bool KillExisting = true)
    {
        // When KillExisting is true the old entry is asked to escape and is expected to remove
        // itself; if Escaped throws, the entry is dropped here instead.
        for (int i = 0; i < Esc.Actions.Count; i++)
        {
            if (Esc.Actions[i].Action == Act)
            {
                try
                {
                    if (KillExisting)
                        Esc.Actions[i].Action.Escaped();
                    else
                        Esc.Actions.RemoveAt(i);
                }
                catch
                {
                    Esc.Actions.RemoveAt(i);
                }
            }
        }
        // The new entry is always appended with an empty key, even when an older copy was escaped
        // or removed above.
        Escaper e = new Escaper();
        e.Action = Act;
        e.Key = string.Empty;
        Esc.Actions.Add(e);
    }

    /// <summary>
    /// Determine whether or not the given EscapableAction has been registered already
    /// </summary>
    public static bool Contains(EscapableAction Act)
    {
        for (int i = 0; i < Esc.Actions.Count; i++) {
            if (Esc.Actions[i].Action == Act)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Determine whether or not the given EscapableAction with specified key has been registered already
    /// </summary>
    public static bool Contains(EscapableAction Act, string Key)
    {
        for (int i = 0; i < Esc.Actions.Count; i++)
        {
            if (Esc.Actions[i].Action == Act && Esc.Actions[i].Key == Key)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Removes every entry for this action whatever its key; the i-- keeps neighbouring matches
    /// from being skipped.
    /// </summary>
    public static void RemoveEscapable(EscapableAction Act)
    {
        // Remove this escapable from the stack
        for (int i = 0; i < Esc.Actions.Count; i++) {
            if (Esc.Actions[i].Action == Act) {
                Esc.Actions.RemoveAt(i);
                i--;
            }
        }

    }

    /// <summary>
    /// Removes only the first entry matching both action and key.
    /// </summary>
    public static void RemoveEscapable(EscapableAction Act, string Key)
    {
        // Remove this escapable from the stack
        for (int i = 0; i < Esc.Actions.Count; i++)
        {
            if (Esc.Actions[i].Action == Act && Esc.Actions[i].Key == Key)
            {
                Esc.Actions.RemoveAt(i);
                return;
            }
        }

    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // Two Escape presses less than 0.1 seconds apart count as one.
            if (Time.time - LastEscape > 0.1f) {
                Escape();
                LastEscape = Time.time;
            }
        }
    }

    /// <summary>
    /// Actually prform the escape action (ie when a user presses escape)
    /// </summary>
    public static void Escape()
    {
        // Escape Procedure!
        if (Esc.Actions.Count > 0)
        {
            // Only the most recent entry is escaped per press, giving last-opened, first-closed
            // order.
            int Pos = Esc.Actions.Count - 1;
            EscapableAction CurrentObject = Esc.Actions[Pos].Action;
            try
            {
                // EscapeKey is set before Escaped runs so the action can read which keyed entry is
                // being closed.
                EscapeKey = Esc.Actions[Pos].Key;
                CurrentObject.Escaped();
            }
            catch
            {
                // Something's gone wrong!
                if (CurrentObject != null)
                {
                    AlarmManager.AddAlert("Unable To Remove " + CurrentObject.ToString() + " From Escapable Queue");
                    // On failure the entry is removed by position so a broken action cannot block
                    // every later Escape.
                    Esc.Actions.RemoveAt(Pos);
                }
            }
            // Escaped is expected to unregister itself; if the same action and key is still
            // present, it is removed here so the stack keeps shrinking.
            if (Contains(CurrentObject, EscapeKey))
            {
                // Garbage object -- doesn't self-remove!
                AlarmManager.AddAlert("Escape Routine Did Not Complete On " + CurrentObject.ToString());
                RemoveEscapable(CurrentObject, EscapeKey);
            }
        }
        else
        {
            // Nothing left to do, do whatever option is selected
            if (Esc.OnLastEscape == EscapeOptions.exitapplication)
                Application.Quit(); // Quit
            // With none, pressing Escape on an empty stack does nothing.
            if (Esc.OnLastEscape == EscapeOptions.gotoscene)
                Application.LoadLevel(Esc.SceneName);
        }
    }

    void OnGUI()
    {
        if (EscButtonTexture != null) {
            // Display an escape button, useful for touchscreens
            if (Esc.Actions.Count > 0) {
                GUIStyle s = new GUIStyle();
                s.normal.background = EscButtonTexture;
                // The button width is divided by the screen's aspect ratio.
                if (GUI.Button(new Rect(Screen.width - EscButtonTexture.width / ((float)Screen.width / Screen.height), Screen.height - EscButtonTexture.height, EscButtonTexture.width, EscButtonTexture.height), string.Empty, s)) {
                    Escape();
                }
            }
        }
    }

    public enum EscapeOptions
    {
        none,
        gotoscene,
        exitapplication
    }

    class Escaper
    {
        public EscapableAction Action;
        public string Key;
    }
}
