/*
 * Streams a movie from StreamingAssets, plays its audio through an added AudioSource, draws it
 * fullscreen, and removes itself once playback stops. Play starts a coroutine that waits until the
 * movie is ready.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoviePlayer : MonoBehaviour 
{
    public bool PlayIntro = true;
    public string DefaultMovie = "IxneViaIntro.ogv";
    bool Started = false;
    MovieTexture Tex;
    AudioSource Src;

    void Start() 
    {
        if (PlayIntro)
            Play(DefaultMovie);
    }

    public void Play(string MovieName)
    {
        StartCoroutine(StartStream(MovieName));
    }

    IEnumerator StartStream(string File)
    {
        WWW Request = new WWW("file://" + Application.streamingAssetsPath + "/" + File);

        Tex = Request.movie;
        Src = gameObject.AddComponent<AudioSource>(); 
        Src.clip = Tex.audioClip; 
        
        // Polls once per frame until enough has loaded to start.
        while(!Tex.isReadyToPlay)
            yield return 0;

        Src.Play(); 
        // Set back to 0 in OnGUI when playback stops.
        Time.captureFramerate = 30;
        Tex.Play();
    }

    void OnGUI()
    {
        if (Tex != null && Tex.isPlaying)
        {
			if (!Started && Tex.isPlaying)
				Started = true;
			
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Tex);
        }
        else
        {
            // Started blocks teardown while the movie is still loading and not yet playing.
            if ( Started )
            {
                Time.captureFramerate = 0;
                Destroy(this);
                Destroy(Src);
            }
        }
    }
}
