using System.Linq;
using VESystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What happens when we click the button to pop out to a ModeUI from a list.
/// </summary>
public class RelModeButton : MonoBehaviour
{
    /// <summary>
    /// What asset does this point to?
    /// </summary>
    public GameObject Target = null;

    public bool MoveTo = true;

    /// <summary>
    /// Changes the UI to be for the new target.
    /// </summary>
    public void ShowAsset()
    {
        // Selecting the target opens its panel straight in Relationships mode.
        VEMouseUI Mouse = (Camera.main.GetComponent(typeof(VEMouseUI))) as VEMouseUI;
        Mouse.Select(Target, "Relationships", false);

        RelationshipDetails D = DataCore.GetCore().GetComponent<RelationshipDetails>();
        // Zero offset refocuses the relationship view on the target itself.
        D.RefocusOn(Target, new Vector3());
    }
}
