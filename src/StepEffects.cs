/*
 * Drives a head bob and footstep audio from the CharacterMotor's state. Update advances two sine
 * phases by the horizontal distance moved and offsets the camera, and carried objects by half as
 * much, from their rest positions. A step sound plays each time the vertical phase wraps. Standing
 * still gives soft steps while turning. Landing, and Jump while still, play the landing section.
 * Sounds are half-second sections of one clip, cut off once Source.time passes StopPoint.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StepEffects : MonoBehaviour {
	public float StepsPerUnit = 0.5f;
	public float StepSizeY = 0.075f;
	public float StepSizeX = 0.075f;
	public float Strength = 1.0f;
	
	public Camera TargetCamera;
	public AudioClip StepSounds;
	public AudioSource Source;
	
	public List<GameObject> Carrying = new List<GameObject>();
	
	private float LastOrientation = 0.0f;
	private float OrientationChange = 0.0f;
	private bool WasGrounded = true;
	private Vector3 InitialPos;
	private Vector3[] CarryInitials;
	private float InitialVolume = 1.0f;
	
	private float xphase = 0.0f; //Goes from 0 to 2PI (0 degress to 360 degrees)
	private float yphase = 0.0f;
	private float StopPoint = 0.0f; //What time to stop the audio source
	
	private bool WasMoving = false;
	private bool WasTurning = false;
	
	
	private CharacterMotor Mtr;
	
	void Start() {
		// Start needs TargetCamera, Source and a CharacterMotor here; the local positions captured
		// now are the rest positions the bob oscillates around.
		InitialPos = TargetCamera.transform.localPosition;
		Mtr = this.GetComponent<CharacterMotor>();
		InitialVolume = Source.volume;
		
		if (Carrying.Count > 0) {
			CarryInitials = new Vector3[Carrying.Count];
			for (int i=0;i<Carrying.Count;i++) {
				CarryInitials[i] = Carrying[i].transform.localPosition;
			}
		}
	}
	
	
	
	void Update() {
		bool Moving = false;
		if (Source.time >= StopPoint) {
			Source.Stop();
		}
		
		if (Mtr.IsGrounded() && !Mtr.IsSliding()) {
			if (!WasGrounded) {
				WasGrounded = true;
				PlayLanding();
			}
			
			if (Mtr.movement.velocity.magnitude != 0) {
				//Evaluate horizontal movement only, ignoring the y-axis
				Vector3 TestVelocity = new Vector3(Mtr.movement.velocity.x,0,Mtr.movement.velocity.z);
				if (TestVelocity.magnitude > 0) {
					Moving = true;
					if (!WasMoving) {
						WasMoving = true;
					}
					// The vertical phase gains 2π·StepsPerUnit per unit of horizontal distance and
					// the sideways phase half that, so the head sways once per two bobs. Example:
					// StepsPerUnit 0.5 at speed 4 gives 4π a second, two wraps and two step
					// sounds.
					yphase = yphase + (StepsPerUnit*Mathf.PI*2)*Time.deltaTime * TestVelocity.magnitude;
					xphase = xphase + (StepsPerUnit*Mathf.PI)*Time.deltaTime * TestVelocity.magnitude;
					
					if (yphase > 2*Mathf.PI) {
						yphase = yphase - (2*Mathf.PI);
						PlayStepSound();
					}
					if (xphase > 2*Mathf.PI) {
						xphase = xphase - (2*Mathf.PI);
					}
					
					float Yoffset = Mathf.Sin(yphase)*StepSizeY*Strength;
					float Xoffset = Mathf.Sin(xphase)*StepSizeX*Strength;
					TargetCamera.transform.localPosition = new Vector3(InitialPos.x+Xoffset,InitialPos.y+Yoffset,InitialPos.z);
					
					
					if (CarryInitials != null) {
						for (int i=0;i<Carrying.Count;i++) {
							Carrying[i].transform.localPosition = CarryInitials[i] + new Vector3(Xoffset*0.5f,Yoffset*0.5f,0);
						}
					}
				}
			}
		} else {
			WasGrounded = false;
		}
		
		
		// Stopping resets both phases to zero and plays one final step if the player had been
		// moving.
		if (!Moving) {
			xphase = 0.0f;
			yphase = 0.0f;
			if (WasMoving) {
				PlayStepSound();
				WasMoving = false;
			}
		} else {
			WasTurning = false;
			// While moving, turning and Jump are not checked, and the turn reference is taken
			// again once the player stops.
			return;
		}
		
		if (transform.localRotation.eulerAngles.y != LastOrientation) {
			LastOrientation = transform.localRotation.eulerAngles.y;
			
			if (!WasTurning) {
				WasTurning = true;
				OrientationChange = transform.localRotation.eulerAngles.y;
			}
			// Standing still, a soft step plays each time the rotation about y drifts more than 15
			// degrees.
			if (Mathf.Abs(LastOrientation-OrientationChange) > 15) {
				OrientationChange = LastOrientation;
				PlaySoftStepSound();
			}
		} else {
			LastOrientation = transform.localRotation.eulerAngles.y;
		}
		
		if (Input.GetButtonDown("Jump")) {
			PlayLanding();
		}
	}
	
	private void PlayStepSound() {
		// Example: a 3.2 s clip gives ceil(6.4) = 7 sections; the index is truncated from Range(0,
		// 6), so footsteps mostly use sections 0 to 5, and PlayLanding uses the last.
		float maxSections = StepSounds.length / 0.5f;
		maxSections = Mathf.Ceil(maxSections);
		float Section = (int)UnityEngine.Random.Range(0,maxSections-1);
		
		if (Source.clip != StepSounds) {
			Source.clip = StepSounds;
		}
		float Rand = UnityEngine.Random.Range(0.9f,1.1f);
		Source.volume = UnityEngine.Random.Range(InitialVolume-0.1f,InitialVolume+0.1f);
		Source.pitch = Rand;
		Source.time = Section*0.5f;
		
		Source.Play();
		
		Source.time = Section*0.5f;
		// Update stops playback about one frame before the section ends, so only this section is
		// heard.
		StopPoint = ((Section+1)*0.5f)-Time.deltaTime;
	}
	
	private void PlaySoftStepSound() {
		float maxSections = StepSounds.length / 0.5f;
		maxSections = Mathf.Ceil(maxSections);
		float Section = (int)UnityEngine.Random.Range(0,maxSections-1);
		
		if (Source.clip != StepSounds) {
			Source.clip = StepSounds;
		}
		float Rand = UnityEngine.Random.Range(1.1f,1.2f);
		// Soft steps are higher pitched and about half the initial volume.
		Source.volume = UnityEngine.Random.Range(InitialVolume/2.0f-0.1f,InitialVolume/2.0f+0.1f);
		Source.pitch = Rand;
		Source.time = Section*0.5f;
		
		Source.Play();
		
		Source.time = Section*0.5f;
		StopPoint = ((Section+1)*0.5f)-Time.deltaTime;
	}
	
	private void PlayLanding() {
		float maxSections = StepSounds.length / 0.5f;
		maxSections = Mathf.Ceil(maxSections);
		// Landing always plays the last section at full volume and normal pitch.
		float Section = maxSections-1;
		
		if (Source.clip != StepSounds) {
			Source.clip = StepSounds;
		}
		Source.volume = 1.0f;
		Source.pitch = 1.0f;
		Source.Stop();
		Source.time = Section*0.5f;
		
		Source.Play();
		
		Source.time = Section*0.5f;
		StopPoint = ((Section+1)*0.5f)-Time.deltaTime;
	}
}
