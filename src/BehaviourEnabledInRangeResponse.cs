/*
 * Enables ToEnable while the numeric value of one shared variable lies within that variable's
 * Minimum and Maximum, or outside that range when Invert is set. Start looks the variable up by
 * name through InteractionSystem.Depend, and Update keeps retrying until it is found; each
 * successful lookup applies PropertyUpdated once.
 */
using UnityEngine;

public class BehaviourEnabledInRangeResponse : MonoBehaviour, ISharedPropertyUser {
    public string Property;
    public MonoBehaviour ToEnable;
    public bool Invert;
    
    private SharedVariable Prop;
    
    void Start () {
        Prop=(SharedVariable)InteractionSystem.Depend(gameObject,this,Property);
        if (Prop!=null) {
            PropertyUpdated();
        }
    }
    
    void Update () {
        if (Prop==null) {
            Prop=(SharedVariable)InteractionSystem.Depend(gameObject,this,Property);
            if (Prop!=null) {
                PropertyUpdated();
            }
        }
            
    }
    
    public void PropertyUpdated() {
        bool Active=true;
        float Val=0;

        try {
            // An unparsable value leaves Val at 0, so it is then judged against the range as 0.
            Val=float.Parse(Prop.Value);
        } catch {}
        
        if (Val<Prop.Minimum) {
            Active=false;
        }
        
        if (Val>Prop.Maximum) {
            Active=false;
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
