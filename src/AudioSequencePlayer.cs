/*
 * Plays Clips in order through two audio sources used in turn, so the next clip can start while
 * the previous one is still sounding. PlaySequence starts the first clip, and Update then drives
 * the rest until the end of the array.
 */
using UnityEngine;

public class AudioSequencePlayer : MonoBehaviour 
{
    public AudioSource SourceA;
    public AudioSource SourceB;
    public AudioClip[] Clips;

    private AudioSource Monitoring;
    private bool PrimarySource = true;
    private bool HasPlayed;
    private bool Playing;

    private int Point = -1;

    void Update()
    {
        if(Playing)
        {
            // Advance once the watched clip has stopped or has passed 80% of its samples; for a
            // 44100-sample clip the next one starts after sample 35280.
            if(Monitoring.isPlaying == false || Monitoring.timeSamples>Monitoring.clip.samples*0.8)
            {
                // HasPlayed is set only by a frame that saw the new clip playing below 80%, so a
                // clip that has just been started is never skipped.
                if(HasPlayed)
                {
                    Point++;
                    if(Point>=Clips.Length)
                    {
                        Point = -1;
                        Playing = false;
                    }
                    else
                    {
                        if(PrimarySource) Monitoring = SourceB;
                        else Monitoring = SourceA;
                        PrimarySource = !PrimarySource;
                        Monitoring.clip = Clips[Point];
                        Monitoring.Play();
                        HasPlayed = false;
                    }
                }
            }
            else HasPlayed = true;
        }
    }

    public void PlaySequence()
    {
        Point = 0;
        if(SourceA == null) SourceA = Camera.main.gameObject.AddComponent<AudioSource>();
        if(SourceB == null) SourceB = Camera.main.gameObject.AddComponent<AudioSource>();
        PrimarySource = true;
        HasPlayed = false;
        Monitoring = SourceA;
        SourceA.clip = Clips[Point];
        SourceA.Play();
        Playing = true;
    }
}
