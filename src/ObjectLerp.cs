/*
 * ControlLerp steers a character toward Destination by setting its motor's input direction on each
 * call. It stops feeding input once the remaining distance fits inside the braking distance, and
 * it sets Complete within 0.08 units. PhysicsLerp holds a target pose and velocity, and Init
 * copies the motor's maximum forward speed.
 */
using UnityEngine;

public class ControlLerp {
	public CharacterMotor Mtr;
	public CharacterController Ctrl;
	public Rigidbody Rb;
	public Transform T;
	
	public Vector3 Destination;
	public bool Complete;
	
	public ControlLerp(GameObject G) {
		Mtr = G.GetComponent<CharacterMotor>();
		Ctrl = G.GetComponent<CharacterController>();
		Rb = G.GetComponent<Rigidbody>();
		T = G.transform;
	}
	
	public void Update() {
		Vector3 diff = T.position - Destination;
		if(diff.magnitude < 0.08f) {
			Complete = true;			
			return;
		}
		// Braking distance is v²/(2a). At speed 4 and acceleration 20 that is 16/40 = 0.4, so
		// input stops 0.4 units short and the character coasts the rest of the way.
		float Dist = ((Ctrl.velocity.magnitude * Ctrl.velocity.magnitude) / (2 * Mtr.movement.maxGroundAcceleration));
		float Brake = Dist;
		if(diff.magnitude <= Mathf.Abs(Brake)) {
			Mtr.inputMoveDirection = Vector3.zero;
			return;
		} else {
			// diff points from the destination to the character, so it is negated to head toward
			// the destination.
			Mtr.inputMoveDirection = -diff.normalized;
		}
	}
}

public class PhysicsLerp {

	public Vector3 TargetLocation = Vector3.zero;
	public Quaternion TargetOrientation = Quaternion.identity;
	public Vector3 TargetVelocity = Vector3.zero;
	
	public CharacterMotor RigidMotor;
	public Rigidbody RigidSource;
	public GameObject Source;
	
	private bool isDone;
	
	public float MaxSpeed;
	
	public PhysicsLerp(GameObject G) {
		RigidMotor = G.GetComponent<CharacterMotor>();
		RigidSource = G.GetComponent<Rigidbody>();
		Source = G;
	}
	
	public bool Done { 
		get {
			return isDone;
		}
	}
	
	void Init() {
		if(RigidMotor != null) {
			MaxSpeed = RigidMotor.movement.maxForwardSpeed;
		}
		if(RigidSource != null) {
		}
		isDone = false;
	}
	
	void Update() {
	}
}
