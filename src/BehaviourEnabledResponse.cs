/*
 * Enables ToEnable when one shared property's value is among EnableValues, or when it is not if
 * Invert is set. Update retries the lookup by name until InteractionSystem.Depend returns
 * non-null, and PropertyUpdated is then applied once.
 */
using UnityEngine;
using System.Collections.Generic;

public class BehaviourEnabledResponse : MonoBehaviour, ISharedPropertyUser {
    public string Property;
    public MonoBehaviour ToEnable;
    public bool Invert;
    public List<string> EnableValues=new List<string>();
    
    private SharedProperty Prop;
    
    void Start () {
        Prop=InteractionSystem.Depend(gameObject,this,Property);
        if (Prop!=null) {
            PropertyUpdated();
        }
    }
    
    void Update () {
        if (Prop==null) {
            Prop=InteractionSystem.Depend(gameObject,this,Property);
            if (Prop!=null) {
                PropertyUpdated();
            }
        }
            
    }
    
    public void PropertyUpdated() {
        bool Active=false;
        string Val=Prop.Value;
        try {
            // Numeric values are normalised through float.Parse, so "1.0" becomes "1" and matches
            // an EnableValues entry of "1"; non-numeric text is kept as it is.
            Val=float.Parse(Val).ToString();
        } catch {}
        if (EnableValues.Contains(Val)) {
            Active=true;
        }
        if (Invert) {
            Active=!Active;
        }
        if (Active) {
                ToEnable.enabled=true;
        } else {
            ToEnable.enabled=false;
        }
    }
}
