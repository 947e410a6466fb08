/*
 * Hands its assigned SharedVariable to PinnedUI.Instance.ToggleTag when PinToggle is called,
 * typically from a button.
 */
using UnityEngine;

public class PinButton : MonoBehaviour {
    public SharedVariable Var;
    public void PinToggle()
    {
        PinnedUI.Instance.ToggleTag(Var);
    }
}
