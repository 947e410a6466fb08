using UnityEngine;

/// <summary>
/// Check if I've reached the evac point!
/// </summary>
public class EvacPointReached : MonoBehaviour {

	/// <summary>
	/// Reaching the evac point is signalled by destruction of the line object, which runs Complete.
	/// </summary>
	void OnDestroy () {
        // Destroy means we've arrived
        if (CallWhenSuccessful != null)
            CallWhenSuccessful.Complete();
	}
	
    public EvacuationPoints CallWhenSuccessful;
}
