/*
 * Plays clips on this object's AudioSource, adding one when absent, and forwards "name|value"
 * strings to InteractionSystem.
 */
using UnityEngine;

public class AnimationAudio : MonoBehaviour {

	void PlaySound (AudioClip S) {
		AudioSource AS = GetComponent<AudioSource>();
		if(AS == null)
			AS = this.gameObject.AddComponent<AudioSource>();

		AS.clip = S;
		AS.Play ();
	}

	void SetProperty(string Name)
	{
		string[] Parts = Name.Split('|');
		InteractionSystem.SetValue(Parts[0], Parts[1]);
	}
}
