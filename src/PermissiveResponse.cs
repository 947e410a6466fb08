/*
 * Sets one output property to TrueValue when every listed input property exactly equals its
 * configured Value, and otherwise to FalseValue unless that is empty. Inputs are looked up with
 * Depend in Start; the output comes from Connect, which is not passed this component.
 */
using UnityEngine;

[System.Serializable]
public class PermissiveResponseOption {
    public string Property;
    public string Value;
    [HideInInspector]
    public SharedProperty Prop;
}

public class PermissiveResponse : MonoBehaviour, ISharedPropertyUser {
    public PermissiveResponseOption[] Properties;
    public string PropertyToSet;
    public string TrueValue;
    public string FalseValue;
    
    private SharedProperty Prop;
    
    void Start() {
        for (int i=0;i<Properties.Length;i++) {
            Properties[i].Prop=InteractionSystem.Depend(gameObject,this,Properties[i].Property);
        }
        Prop=InteractionSystem.Connect(gameObject,PropertyToSet);
    }
    
    public void PropertyUpdated() {
        // With an empty Properties array the loop never runs, so TrueValue is written.
        bool AllTrue=true;
        for (int i=0;i<Properties.Length;i++) {
                if (Properties[i].Prop.Value!=Properties[i].Value) {
                    AllTrue=false;
                    break;
                }
        }
        if (AllTrue) {
            Prop.Set(TrueValue,true);
        } else {
            if (FalseValue!=string.Empty) {
                Prop.Set(FalseValue,true);
            }
        }
    }
}
