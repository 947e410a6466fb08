using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class HeatMapBinding
{
    public SharedProperty Var=null;
    public string HeatMapName = string.Empty;
    public string PropertyName = string.Empty;
}



/// <summary>
/// Re-applies each bound shared property to the heat map layer with the same name. Changes are
/// batched, so there is at most one refresh per frame.
/// </summary>
public class HeatMapPropertyBinding : MonoBehaviour, ISharedPropertyUser
{
    bool ChangesDetected = false;
    public HeatMapColours Map;
    public List<HeatMapBinding> Bindings=new List<HeatMapBinding>();

	// Use this for initialization
	void Start ()
    {
        for (int I = 0; I < Bindings.Count; I++)
        {
            // Each binding subscribes by property name; PropertyUpdated is the callback that
            // follows.
            Bindings[I].Var = InteractionSystem.Depend(this.gameObject, this, Bindings[I].PropertyName);
        }
        UpdateAll();
    }

    /// <summary>
    /// Poll For Updates
    /// </summary>
    void Update()
    {
        if (ChangesDetected)
        {
            UpdateAll();
            ChangesDetected = false;
        }
    }

    /// <summary>
    /// AN Update Arrived Through The Shared Property System
    /// </summary>
    public void PropertyUpdated()
    {
        // Only sets a flag, so several updates in one frame cause a single UpdateAll.
        ChangesDetected = true;
    }

    /// <summary>
    /// Main Values Update
    /// </summary>
    void UpdateAll()
    {
        foreach (HeatMapBinding H in Bindings)
        {
            foreach (HeatMapLayer L in Map.Points)
            {
                if (L.Name == H.HeatMapName)
                {
                    // Only the first layer with a matching name is set; a value that is not
                    // numeric (yet) leaves the layer as it was.
                    float F;
                    if (H.Var != null && float.TryParse(H.Var.Value, out F))
                        L.Value = F;
                    break;
                }
            }
        }

        // Marks the map as dirty, so a map with OnlyUpdateWhenRequired set redraws on its next
        // Update.
        Map.HasChanged();
    }
}
