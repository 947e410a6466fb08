using NCalc;

using UnityEngine;
using UnityEngine.UI;

public class EditInteraction : Interaction
{
    public override void Interact(Interactor I)
    {
        // Open the UI and get to wrecking a user stuff...
        Debug.Log("It's time to begin editing this little biatch!");
    }

    /// <summary>
    /// isReady always returns true, so this interaction never waits.
    /// </summary>
    public override bool isReady()
    {
        return true;
    }
}
