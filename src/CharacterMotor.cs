using UnityEngine;

/// <summary>
/// Walks a CharacterController: accelerates toward inputMoveDirection at up to maxForwardSpeed,
/// applies gravity while off the ground, and keeps movement.velocity as the speed actually moved.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class CharacterMotor : MonoBehaviour
{
    [System.Serializable]
    public class CharacterMotorMovement
    {
        public float maxForwardSpeed = 3.0f;
        public float maxGroundAcceleration = 30.0f;
        public float gravity = 10.0f;
        public float maxFallSpeed = 20.0f;

        [System.NonSerialized]
        public Vector3 velocity = Vector3.zero;
    }

    public CharacterMotorMovement movement = new CharacterMotorMovement();

    // World-space direction wanted by the controller (length up to 1); y is ignored.
    [System.NonSerialized]
    public Vector3 inputMoveDirection = Vector3.zero;

    private CharacterController Controller;
    private bool Grounded = true;
    private Vector3 GroundNormal = Vector3.up;

    void Awake()
    {
        Controller = GetComponent<CharacterController>();
    }

    void FixedUpdate()
    {
        float Dt = Time.deltaTime;
        if (Dt <= 0f) return;

        Vector3 Desired = new Vector3(inputMoveDirection.x, 0f, inputMoveDirection.z);
        if (Desired.sqrMagnitude > 1f) Desired.Normalize();
        Desired *= movement.maxForwardSpeed;

        Vector3 Horizontal = new Vector3(movement.velocity.x, 0f, movement.velocity.z);
        Horizontal = Vector3.MoveTowards(Horizontal, Desired, movement.maxGroundAcceleration * Dt);

        // On the ground a small push down keeps contact; in the air gravity builds up.
        float Fall = Grounded ? -movement.gravity * Dt : Mathf.Max(movement.velocity.y - movement.gravity * Dt, -movement.maxFallSpeed);

        Vector3 Before = transform.position;
        CollisionFlags Flags = Controller.Move(new Vector3(Horizontal.x, Fall, Horizontal.z) * Dt);
        Grounded = (Flags & CollisionFlags.Below) != 0 || Controller.isGrounded;
        if (!Grounded) GroundNormal = Vector3.up;

        movement.velocity = (transform.position - Before) / Dt;
        if (Grounded && movement.velocity.y < 0f) movement.velocity.y = 0f;
    }

    void OnControllerColliderHit(ControllerColliderHit Hit)
    {
        if (Hit.normal.y > 0f) GroundNormal = Hit.normal;
    }

    public bool IsGrounded()
    {
        return Grounded;
    }

    /// <summary>True when standing on ground steeper than the controller's slope limit.</summary>
    public bool IsSliding()
    {
        return Grounded && Vector3.Angle(GroundNormal, Vector3.up) > Controller.slopeLimit;
    }
}
