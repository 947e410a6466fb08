using System;
using VESystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What subtask are we doing?
/// </summary>
[Serializable]
public class ObjectiveElement : IComparable<ObjectiveElement>
{
    /// <summary>
    /// What name to show on the objectlist
    /// </summary>
    public string Name;

    /// <summary>
    /// What's the qualified field name?
    /// </summary>
    public string ConditionProperty;

    /// <summary>
    /// What value (in string form) must it be?
    /// </summary>
    public string ConditionValue;

    /// <summary>
    /// What Target moves the UI to?
    /// </summary>
    public GameObject Target;

    /// <summary>
    /// Found description text
    /// </summary>
    public string Description;

    /// <summary>
    /// Hide the entry?
    /// </summary>
    public bool Label;

    /// <summary>
    /// For ordered objectlists , 
    /// what place should it fall in?
    /// </summary>
    public int Sequence;

    /// <summary>
    /// Hide the entry?
    /// </summary>
    public bool Lock;

    /// <summary>
    /// Checked yet
    /// </summary>
    [HideInInspector]
    public bool State;

    /// <summary>
    /// Cached property for speed purposes
    /// </summary>
    [HideInInspector]
    public SharedProperty Prop;

    /// <summary>
    /// Cached interaction for speed purposes
    /// </summary>
    [HideInInspector]
    public Interaction Int;

    /// <summary>
    /// Interaction Name
    /// </summary>
    [HideInInspector]
    public string InteractionName = string.Empty;

    /// <summary>
    /// Was faulty in the last ping?
    /// </summary>
    [HideInInspector]
    public bool PreviousState;

    /// <summary>
    /// Compare objective to another objective - used for ordered objectives.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public int CompareTo(ObjectiveElement other)
    {
        // Sorting orders objectives by Sequence ascending; equal Sequence values compare as zero,
        // so their order among themselves is not fixed.
        return Sequence.CompareTo(other.Sequence);
    }
}
