/*
 * Activates or deactivates this GameObject, and by default its descendants, according to whether a
 * shared property's value appears verbatim in ActiveValues, with Invert flipping the outcome.
 * Start only looks the property up, so nothing changes until PropertyUpdated runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnabledResponse : MonoBehaviour, ISharedPropertyUser {
    
    public string Property;
    public bool Invert;
    public bool IncludeChildren=true;
    public List<string> ActiveValues=new List<string>();
    private SharedProperty Prop;
    
    void Start() {
        Prop=InteractionSystem.Depend(gameObject,this,Property);
    }
    
    /// <summary>
    /// Works depth first: it sets G's own active flag, then each child's in turn when
    /// IncludeChildren is set.
    /// </summary>
    private void Able(GameObject G, bool Dir) {
        G.SetActive(Dir);
        if (IncludeChildren) {
            for (int i=0;i<G.transform.childCount;i++) {
                Able(G.transform.GetChild(i).gameObject,Dir);
            }
        }
    }
    
    public void PropertyUpdated() {
        bool Active=false;
        if (ActiveValues.Contains(Prop.Value)) {
                Active=true;
        }
        if (Invert) {
            Active=!Active;
        }
        if (Active) {
            Able(gameObject,true);
        } else {
            Able(gameObject,false);
        }
    }
}
