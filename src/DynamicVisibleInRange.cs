/*
 * Looks up the named property on the ARDIServer attached to the DataCore object. It then adds a
 * hiding component (translucent in EditorMode) and a BehaviourEnabledInRangeResponse aimed at it
 * with Invert set, and returns both through Internals.
 */
using UnityEngine;

public class DynamicVisibleInRange : DynamicBehaviour {

    public bool EditorMode = false;
    public string Property = "0";

    public override DynamicBehaviour.Created Apply() {
        ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
        ARDIServer.Prop P = ARDI.GetPropertyFromName(Property);
        if (!EditorMode) {
            InvisibleResponse IR = gameObject.AddComponent<InvisibleResponse>();
            Internals.Add(IR);
            BehaviourEnabledInRangeResponse BEIR = gameObject.AddComponent<BehaviourEnabledInRangeResponse>();
            // Property is set from the server's returned entry, not from the raw Property string.
            BEIR.Property = P.Name;
            BEIR.ToEnable = IR;
            BEIR.Invert = true;
            Internals.Add(BEIR);
        } else {
            TranslucentResponse IR = gameObject.AddComponent<TranslucentResponse>();
            Internals.Add(IR);
            BehaviourEnabledInRangeResponse BEIR = gameObject.AddComponent<BehaviourEnabledInRangeResponse>();
            BEIR.Property = P.Name;
            BEIR.ToEnable = IR;
            BEIR.Invert = true;
            Internals.Add(BEIR);
        }

        return new Created(Internals.ToArray());
    }
}
