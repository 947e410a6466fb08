/*
 * Named timers that turn elapsed game time into a Percentage for fading effects. TimerSet holds
 * them in a dictionary and, from its Update, advances every one whose StartTime is not -1. Timer
 * holds the shared state machine and the calls that switch State and restart StartTime. Each
 * subclass's Update turns the time since StartTime into Percentage and reports completion.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimerSet {
    public Dictionary<string,Timer> Timers=new Dictionary<string,Timer>();
    
    public Timer GetTimer(string s) {
        if (Timers.ContainsKey(s)) {
            return Timers[s];
        }
        return null;
    }
    
    public void Update() {
        // Updates all running timers
        
        foreach(KeyValuePair<string,Timer> p in Timers)
        {
            //Only update if it has been set to run
            if(p.Value.StartTime!=-1)
                p.Value.Update();    
        }
    }

    /// <summary>
    /// Add, AddReverse and AddSmooth throw through Dictionary.Add if the name is taken; the new
    /// timer has a StartTime, but its State stays unused until Start or another state call.
    /// </summary>
    public LinearTimer AddLinear(string Name, float Duration) {
        LinearTimer T=new LinearTimer(Duration);
        Timers.Add(Name,T);
        return T;
    }
    
    public ReverseLinearTimer AddReverse(string Name, float Duration) {
        ReverseLinearTimer T=new ReverseLinearTimer(Duration);
        Timers.Add(Name,T);
        return T;
    }
    
    public SmoothTimer AddSmooth(string Name, float Duration) {
        SmoothTimer T=new SmoothTimer(Duration);
        Timers.Add(Name,T);
        return T;
    }

    // returns a linear timer with set duration, or existing one if it already exists
    public Timer LinearTiming(string Name, float Duration) {
        // Returns an existing timer unchanged, whatever its type or Duration; only a newly created
        // timer is started here.
        if (Timers.ContainsKey(Name)) {
            return Timers[Name];
        }
        Timer T=new LinearTimer(Duration);
        Timers.Add(Name,T);
        T.Start();
        return T;
    }
    
    // removes the timer
    public void KillTimer(string Name) {
        Timers.Remove(Name);
    }
    
    //starts a section displaying
    public void StartSection(string Name, Timer T) {
        Timers.Add(Name,T);
    }
    
    //reverses a section
    public void Reverse (string Name, float Duration) {
        if (Timers.ContainsKey(Name)) {
            Timer T=Timers[Name];
            // A timer that is already falling is left alone; otherwise it jumps to full and starts
            // falling from the current time.
            if (T.State!=Timer.TimerState.falling) {
                T.Reverse();
            }
        }
    }
    
    public bool DrawSection(string Name) {
        if (Timers.ContainsKey(Name)) {
            return true;
        }
        return false;
    }
    
    // Looks up a timer, obviously
    public Timer this[string s] {
        get {
            return GetTimer(s);
        }
    }

}

public abstract class Timer {
    public float Percentage;	// a float holding the current percentage
    public TimerState State;

    public enum TimerState {
        unused,
        rising,
        high,
        falling,
        low
    }

    /// <summary>
    /// -1 means idle: TimerSet.Update skips the timer and every subclass Update returns false.
    /// </summary>
    public float StartTime=-1f;
    public float Duration=1f;
    public abstract bool Update(); // to be written by each actual timer

    /// <summary>
    /// True in every state except low, including unused.
    /// </summary>
    public bool HasStarted {
        get {
            if (State==TimerState.low) {
                return false;
            }
            return true;
        }
    }
    
    public bool HasFinished {
        get {
            if (State==TimerState.high) {
                return true;
            }
            if (State==TimerState.low) {
                return true;
            }
            return false;
        }
    }
    
    public void Start() {
        State=TimerState.rising;
        Percentage=0;
        StartTime=Time.time;
    }
    
    public void Stop() {
        State=TimerState.high;
        Percentage=1;
        // A StartTime of -1 marks the timer idle, so TimerSet.Update skips a stopped timer.
        StartTime=-1;
    }
    
    public void Upwards() {
        // Ignored while already high or rising, or at Percentage 1. The rise is timed from now, so
        // LinearTimer's Percentage starts again from 0 rather than from its current value.
        if (State!=TimerState.high && State!=TimerState.rising) {
            if (Percentage!=1) {
                State=TimerState.rising;
                StartTime=Time.time;
            }
        }
    }
    
    public void Downwards() {
        // Likewise ignored while low or falling or at 0; LinearTimer's fall then restarts from 1.
        if (State!=TimerState.low && State!=TimerState.falling) {
            if (Percentage!=0) {
                State=TimerState.falling;
                StartTime=Time.time;
            }
        }
    }
    
    public void Reset() {
        State=TimerState.low;
        Percentage=0;
        StartTime=-1;
    }
    
    public void Reverse() {
        State=TimerState.falling;
        Percentage=1;
        StartTime=Time.time;
    }
    
}

public class LinearTimer : Timer {
    public LinearTimer(float Dur) {
        Duration=Dur;
        StartTime=Time.time;
    }

    /// <summary>
    /// Percentage is elapsed time over Duration while rising, and one minus that while falling:
    /// with Duration 2 and StartTime 10, a Time.time of 11 gives 0.5 either way. Returns true on
    /// the update that reaches full, on falling updates before 0, and in the unused state.
    /// </summary>
    public override bool Update() {
        // returns true at completion
        if (StartTime==-1) {
            return false;
        }
        if (State==Timer.TimerState.rising) {
            Percentage=(Time.time-StartTime)/Duration;
            if (Percentage>=1) {
                StartTime=-1;
                State=TimerState.high;
                return true;
            }
            return false;
        }
        if (State==Timer.TimerState.falling) {
            Percentage=1-(Time.time-StartTime)/Duration;
            if (Percentage<=0) {
                State=TimerState.low;
                StartTime=-1;
                return false;
            }
            return true;
        }
        if (State==Timer.TimerState.low) {
            return false;
        }
        return true;
    }

}

public class ReverseLinearTimer : Timer {
    public ReverseLinearTimer(float Dur) {
        Duration=Dur;
        StartTime=Time.time;
    }

    public override bool Update() {
        // returns true at completion
        if (StartTime==-1) {
            return false;
        }
        
        // Falls from 1 at StartTime to 0 after Duration, so Duration 4 with 1 second elapsed gives
        // 0.75. StartTime stays set after reaching 0, so later updates keep returning true.
        Percentage=1-((Time.time-StartTime)/Duration);
        
        if (Percentage<=0) {
            State=TimerState.high;
            return true;
        }
        
        return false;
    }

}

public class SmoothTimer : Timer {
    public bool Done;
    
    public SmoothTimer(float Dur) {
        Duration=Dur;
        StartTime=Time.time;
    }

    public override bool Update() {
        if (StartTime==-1) {
            return false;
        }
        
        // Mathf.SmoothStep eases the elapsed fraction, so a fraction of 0.25 gives 0.15625, and it
        // clamps to 1 once Duration has passed, after which every update returns true.
        Percentage=Mathf.SmoothStep(0,1,(Time.time-StartTime)/Duration);

        if (Percentage>=1) {
            State=TimerState.high;
            return true;
        }
        
        return false;
    }
    

}
