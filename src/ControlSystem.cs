using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sits on the core object and decides who may drive the camera: the registered control methods
/// (one active at a time), locks held by scripts, UI locks, scripted control of the player, and
/// mouse or keyboard input consumed by UI. Blockout rects (GUI coordinates) and consumed mouse input
/// count for the frame they are sent in and the next one, since senders run in LateUpdate, OnGUI or
/// Update and the camera tests in Update.
/// </summary>
public class ControlSystem : MonoBehaviour
{
    public enum ConsumeType { none, mouse, keyboard, both };

    // Set each frame by UI that owns the keyboard or mouse (KeepKeyboardFocus); cleared in LateUpdate.
    public ConsumeType Consumed = ConsumeType.none;
    private ConsumeType LastConsumed = ConsumeType.none;

    private static ControlSystem Instance;
    private static List<IControlMethod> Methods = new List<IControlMethod>();
    private static IControlMethod Active;
    private static List<GameObject> Locks = new List<GameObject>();
    private static List<GameObject> UILocks = new List<GameObject>();
    private static int Controlled = 0;
    private static int MouseFrame = -10;
    private static int RectFrame = -10;
    private static List<Rect> Blockouts = new List<Rect>();
    private static List<Rect> LastBlockouts = new List<Rect>();

    void Awake()
    {
        // A new core starts a new scene: locks and input state of the old one are dropped.
        Instance = this;
        Locks.Clear();
        UILocks.Clear();
        Controlled = 0;
        MouseFrame = -10;
        Blockouts.Clear();
        LastBlockouts.Clear();
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    void LateUpdate()
    {
        LastConsumed = Consumed;
        Consumed = ConsumeType.none;
    }

    static bool Gone(IControlMethod M)
    {
        return M == null || (M is Object && (Object)M == null);
    }

    public static void RegisterControlMethod(IControlMethod M)
    {
        Methods.RemoveAll(Gone);
        if (!Methods.Contains(M)) Methods.Add(M);
    }

    public static void UnregisterControlMethod(IControlMethod M)
    {
        Methods.Remove(M);
        if (Active == M) Active = null;
    }

    /// <summary>
    /// Makes M the one method in control: every other registered method is disabled. Re-entry from
    /// M's own OnEnable, or a null method, changes nothing.
    /// </summary>
    public static void ActiveControlMethod(IControlMethod M)
    {
        if (Gone(M))
        {
            Debug.LogWarning("No Control Method To Activate");
            return;
        }
        if (Active == M) return;
        Active = M;
        RegisterControlMethod(M);
        foreach (IControlMethod O in Methods.ToArray())
        {
            if (O != M) O.DisableController();
        }
        M.EnableController();
    }

    public static IControlMethod GetActiveControlMethod()
    {
        if (Gone(Active)) Active = null;
        return Active;
    }

    /// <summary>
    /// Re-bases the active method on the camera's current pose after outside code moved it.
    /// </summary>
    public static void Tare()
    {
        if (GetActiveControlMethod() != null) Active.Sync();
    }

    public static void LookAt(Vector3 V)
    {
        if (GetActiveControlMethod() != null) Active.LookAt(V);
    }

    public static void SetRotation(Quaternion Q)
    {
        if (GetActiveControlMethod() != null) Active.SetRotation(Q);
    }

    // Scripts driving the camera lock out the user's input until they unlock.
    public static void LockControl(GameObject Owner)
    {
        if (!Locks.Contains(Owner)) Locks.Add(Owner);
    }

    public static void UnlockControl(GameObject Owner)
    {
        Locks.Remove(Owner);
        if (!isLocked) Tare();
    }

    public static bool isLocked
    {
        get
        {
            Locks.RemoveAll(G => G == null);
            return Locks.Count > 0;
        }
    }

    public static void LockUI(GameObject Owner)
    {
        if (!UILocks.Contains(Owner)) UILocks.Add(Owner);
    }

    public static void UnlockUI(GameObject Owner)
    {
        UILocks.Remove(Owner);
    }

    /// <summary>
    /// True while a UI element holds focus: a UI lock, or a text panel that keeps the keyboard.
    /// </summary>
    public static bool IsUIElementActive()
    {
        UILocks.RemoveAll(G => G == null);
        return UILocks.Count > 0 || InstanceConsumed(ConsumeType.keyboard);
    }

    // An animation or interaction drives the player: user input is ignored until EndControl.
    public static void StartControl()
    {
        Controlled++;
    }

    public static void EndControl()
    {
        if (Controlled > 0) Controlled--;
        if (Controlled == 0) Tare();
    }

    public static bool InControl
    {
        get { return Controlled > 0; }
    }

    public static void ConsumeMouseInput()
    {
        MouseFrame = Time.frameCount;
    }

    static bool InstanceConsumed(ConsumeType T)
    {
        if (Instance == null) return false;
        return Instance.Consumed == T || Instance.LastConsumed == T
            || Instance.Consumed == ConsumeType.both || Instance.LastConsumed == ConsumeType.both;
    }

    public static bool ConsumedMouseInput()
    {
        int Age = Time.frameCount - MouseFrame;
        return isLocked || Controlled > 0 || (Age >= 0 && Age <= 1) || InstanceConsumed(ConsumeType.mouse);
    }

    public static bool ConsumedKeyboardInput()
    {
        return isLocked || Controlled > 0 || InstanceConsumed(ConsumeType.keyboard);
    }

    static void RollRects()
    {
        int F = Time.frameCount;
        if (F == RectFrame) return;
        if (F == RectFrame + 1)
        {
            List<Rect> T = LastBlockouts;
            LastBlockouts = Blockouts;
            Blockouts = T;
        }
        else LastBlockouts.Clear();
        Blockouts.Clear();
        RectFrame = F;
    }

    /// <summary>
    /// Marks a screen area (GUI coordinates, origin top-left) where clicks belong to the UI.
    /// </summary>
    public static void BlockoutRect(Rect R)
    {
        RollRects();
        Blockouts.Add(R);
    }

    /// <summary>
    /// True when the point (GUI coordinates) lies outside every blockout, so the scene may use it.
    /// </summary>
    public static bool BlockoutTest(Vector2 P)
    {
        RollRects();
        foreach (Rect R in Blockouts) if (R.Contains(P)) return false;
        foreach (Rect R in LastBlockouts) if (R.Contains(P)) return false;
        return true;
    }
}
