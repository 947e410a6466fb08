using UnityEngine;

/// <summary>
/// Base of every tour step. ScriptSystem creates a step from the element of the same name, fills its
/// public fields from the attributes, sets Parent and calls Begin; it then calls OnUpdate and OnGUI
/// each frame while the step is active. A step holds the script while Blocking is set and leaves
/// the active list once Complete, unless Persistent keeps it there (captions, pulses) until its
/// parent element ends.
/// </summary>
public class ScriptStep
{
    public ScriptSystem Parent;
    public bool Blocking = true;
    public bool Persistent = false;
    public bool Complete = false;

    public virtual void Begin() { }

    public virtual void OnUpdate() { }

    public virtual void OnGUI() { }

    /// <summary>Jumps to the step's end state when the script is stopped or skipped.</summary>
    public virtual void Skip() { }

    /// <summary>Called when the step leaves the active list.</summary>
    public virtual void MovedOn() { }

    /// <summary>Undoes the step when the script ends.</summary>
    public virtual void Reset() { }

    public virtual void Cleanup() { }

    /// <summary>Whether the runner descends into the child elements of this step.</summary>
    public virtual bool AllowChildren()
    {
        return true;
    }

    /// <summary>Called when the step's child elements are done, so a persistent step retires.</summary>
    public virtual void EndPersistent()
    {
        Persistent = false;
    }

    /// <summary>The step is done and no longer holds the script.</summary>
    protected void Finished()
    {
        Complete = true;
        Blocking = false;
    }

    protected static UnityEngine.Object[] FindObjectsOfType(System.Type T)
    {
        return UnityEngine.Object.FindObjectsOfType(T);
    }
}
