/*
 * Plays back a recorded path by moving Tracker.Beacon through Tracker.Points on a Catmull-Rom
 * curve while Running is true. It moves one segment at a time and starts over at the first segment
 * after the last. The first segment's time span sets the speed, and positions are offsets added to
 * Tracker.TrackStart. Clearing Running resets progress, so the next run starts from the beginning.
 */
using System;
using System.Linq;
using UnityEngine;
using VESystem;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Runs a routine showing the tracer through the world.
/// </summary>
public class Tracing3D : MonoBehaviour
{
    /// <summary>
    /// Data Record
    /// </summary>
    public MovementTraceFromHistory Tracker;
    public bool Running;

    private float BaseOffset = 0;
    private float BaseLength = 0;

    /// <summary>
    /// A value of -1 marks a run not yet started; otherwise this is the time elapsed within the
    /// current segment. The segment runs from point CurrentDestination - 1 to point
    /// CurrentDestination.
    /// </summary>
    private float CurrentOffset = -1f;
    private int CurrentDestination = 1;

    private float TimeScale = 1f;

    void Start()
    {
        CurrentOffset = -1f;
        CurrentDestination = 1;
    }

    void Update()
    {
        if(!Running)
        {
            CurrentOffset = -1f;
            return;
        }

        if (Tracker.Beacon == null) 
        {
            // No marker. Exit.
            Debug.Log("Skipping - No Beacon Found");
            return;
        }
        else if(CurrentOffset == -1f)
        {
            Debug.Log("Beginning Run!");
            // Beginning replay.
            CurrentOffset = 0f;
            CurrentDestination = 1;
            BaseOffset = Tracker.Points[0].TimeOffset;
            BaseLength = Tracker.Points[1].TimeOffset - BaseOffset;
            // The first segment plays in 5 seconds, since the offset grows by BaseLength / 5 per
            // second. TimeScale is not recomputed, so a later segment twice as long takes 10
            // seconds.
            TimeScale = (BaseLength / 5); // for display...
        }

        CurrentOffset += Time.deltaTime * TimeScale;

        float Position = CurrentOffset / BaseLength;

        // Step to next destination if we're over length
        if(Position > 1f)
        {
            // Past a segment's end the leftover time is dropped and the next segment, or the first
            // segment after the last, starts at 0.
            CurrentDestination++;

            if(CurrentDestination >= Tracker.Points.Count)
            {
                // Reset at end of run...
                CurrentOffset = 0;
                CurrentDestination = 1;
                BaseOffset = Tracker.Points[0].TimeOffset;
                BaseLength = Tracker.Points[1].TimeOffset - BaseOffset;
            }
            else
            {
                // Or step to next.
                CurrentOffset = 0;
                BaseOffset = Tracker.Points[CurrentDestination - 1].TimeOffset;
                BaseLength = Tracker.Points[CurrentDestination].TimeOffset - BaseOffset;
            }
        }

        int I = CurrentDestination;
        Vector3 Begin;
        Vector3 End;

        // Past either end of the list, a mirror point is made by stepping the same distance again.
        // For example, a last point at (4,0,0) after (2,0,0) gives End (6,0,0).
        if (I < Tracker.Points.Count - 1)
            End = Tracker.Points[I + 1].Position;
        else
            End = Tracker.Points[Tracker.Points.Count - 1].Position +
                (Tracker.Points[Tracker.Points.Count - 1].Position - Tracker.Points[Tracker.Points.Count - 2].Position);

        if (I > 1)
            Begin = Tracker.Points[I - 2].Position;
        else
            Begin = Tracker.Points[0].Position +
                (Tracker.Points[0].Position - Tracker.Points[1].Position);

        Vector3 FinalResult = SplineSolver(Begin, Tracker.Points[CurrentDestination - 1].Position,
            Tracker.Points[CurrentDestination].Position, End, Position);

            Tracker.Beacon.transform.position = FinalResult + Tracker.TrackStart;
    }

    /// <summary>
    /// Uniform Catmull-Rom per axis, with y = t squared and f = t cubed. t = 0 gives p1 and t = 1
    /// gives p2, so the beacon passes through every recorded point.
    /// </summary>
    Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float a = 0f, b = 0f, c = 0f;

        float y = t * t, f = y * t;
        a = 0.5f * ((2 * p1.x) + (-p0.x + p2.x) * t + (2 * p0.x - 5 * p1.x + 4 * p2.x - p3.x) * y + (-p0.x + 3 * p1.x - 3 * p2.x + p3.x) * f);
        b = 0.5f * ((2 * p1.y) + (-p0.y + p2.y) * t + (2 * p0.y - 5 * p1.y + 4 * p2.y - p3.y) * y + (-p0.y + 3 * p1.y - 3 * p2.y + p3.y) * f);
        c = 0.5f * ((2 * p1.z) + (-p0.z + p2.z) * t + (2 * p0.z - 5 * p1.z + 4 * p2.z - p3.z) * y + (-p0.z + 3 * p1.z - 3 * p2.z + p3.z) * f);

        return (new Vector3(a, b, c));
    }
}
