using UnityEngine;

/// <summary>
/// First-person control of the player object: WASD walks through the CharacterMotor, a left-drag
/// outside blocked-out UI turns the player (yaw) and RedirectY, the head, up and down (pitch).
/// Input is ignored while ControlSystem is locked or has taken control of the player.
/// </summary>
public class CameraAndMovement : MonoBehaviour, IControlMethod
{
    public GameObject RedirectY;

    public float MouseSensitivityX = 2f;
    public float MouseSensitivityY = 2f;
    public float minimumY = -60f;
    public float maximumY = 60f;

    private float Yaw;
    private float Pitch;
    private bool Held;
    private CharacterMotor Motor;

    private bool Moving;
    private Vector3 MoveFrom;
    private Vector3 MoveDest;
    private float MoveStart;
    private float MoveTime;

    void Start()
    {
        Motor = GetComponent<CharacterMotor>();
        ControlSystem.RegisterControlMethod(this);
        if (ControlSystem.GetActiveControlMethod() == null) ControlSystem.ActiveControlMethod(this);
        Sync();
    }

    void OnDestroy()
    {
        ControlSystem.UnregisterControlMethod(this);
    }

    void Update()
    {
        if (Moving)
        {
            float T = MoveTime > 0f ? (Time.time - MoveStart) / MoveTime : 1f;
            transform.position = Vector3.Lerp(MoveFrom, MoveDest, Mathf.SmoothStep(0f, 1f, T));
            if (T >= 1f) Moving = false;
            return;
        }

        // An animation is steering the motor.
        if (ControlSystem.InControl) return;

        Vector3 Dir = Vector3.zero;
        if (!ControlSystem.ConsumedKeyboardInput())
        {
            Dir = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
            if (Dir.sqrMagnitude > 1f) Dir.Normalize();
        }
        if (Motor != null) Motor.inputMoveDirection = transform.rotation * Dir;

        if (ControlSystem.ConsumedMouseInput())
        {
            Held = false;
            return;
        }
        if (Input.GetMouseButtonDown(0) && ControlSystem.BlockoutTest(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
        {
            Held = true;
        }
        if (!Held) return;
        if (!Input.GetMouseButton(0)) Held = false;

        Yaw += Input.GetAxis("Mouse X") * MouseSensitivityX;
        Pitch += Input.GetAxis("Mouse Y") * MouseSensitivityY;
        Apply();
    }

    void Apply()
    {
        if (minimumY != maximumY) Pitch = Mathf.Clamp(Pitch, minimumY, maximumY);
        if (RedirectY != null)
        {
            transform.rotation = Quaternion.Euler(0f, Yaw, 0f);
            RedirectY.transform.localRotation = Quaternion.Euler(-Pitch, 0f, 0f);
        }
        else transform.rotation = Quaternion.Euler(-Pitch, Yaw, 0f);
    }

    static float Wrap(float A)
    {
        return A > 180f ? A - 360f : A;
    }

    public void DisableController()
    {
        if (Motor != null) Motor.inputMoveDirection = Vector3.zero;
        Held = false;
        this.enabled = false;
    }

    public void EnableController()
    {
        this.enabled = true;
    }

    /// <summary>
    /// Takes yaw from the player and pitch from the head after something else has turned them.
    /// </summary>
    public void Sync()
    {
        Yaw = transform.eulerAngles.y;
        Pitch = -Wrap(RedirectY != null ? RedirectY.transform.localEulerAngles.x : transform.eulerAngles.x);
    }

    public void LookAt(Vector3 V)
    {
        Vector3 Eye = RedirectY != null ? RedirectY.transform.position : transform.position;
        Vector3 D = V - Eye;
        if (D.sqrMagnitude == 0f) return;
        Yaw = Mathf.Atan2(D.x, D.z) * Mathf.Rad2Deg;
        Pitch = Mathf.Atan2(D.y, new Vector2(D.x, D.z).magnitude) * Mathf.Rad2Deg;
        Apply();
    }

    public void SetRotation(Quaternion V)
    {
        Vector3 E = V.eulerAngles;
        Yaw = E.y;
        Pitch = -Wrap(E.x);
        Apply();
    }

    public void MoveTo(GameObject G, float Speed)
    {
        MoveTo(G.transform.position, Speed);
    }

    /// <summary>
    /// Moves the player to Pos over Speed seconds, as OrbitalCamera.MoveTo does with its pivot.
    /// </summary>
    public void MoveTo(Vector3 Pos, float Speed)
    {
        if (Motor != null) Motor.inputMoveDirection = Vector3.zero;
        Moving = true;
        MoveFrom = transform.position;
        MoveDest = Pos;
        MoveStart = Time.time;
        MoveTime = Speed;
    }

    public GameObject GetObject()
    {
        return this.gameObject;
    }
}
