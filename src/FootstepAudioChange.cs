/*
 * Trigger zone that swaps the player's StepEffects footstep clip for Clip on entry.
 */
using UnityEngine;

public class FootstepAudioChange : MonoBehaviour {
	public GameObject Player;
	public AudioClip Clip;
	
	void OnTriggerEnter(Collider Other) {
		if (Other.gameObject == Player) {
			StepEffects SE = Player.GetComponent<StepEffects>();
			SE.StepSounds = Clip;
		}
	}
}
