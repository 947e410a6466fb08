/*
 * Adds a component that hides the object, or in EditorMode one that makes it translucent instead.
 * It registers that component in Internals, passes it to OnlyActiveWhenEnabled and returns
 * Internals.
 */
using UnityEngine;

public class DynamicVisibility : DynamicBehaviour {

    public bool EditorMode = false;

    public override DynamicBehaviour.Created Apply() {
        if (!EditorMode) {
            InvisibleResponse IR = gameObject.AddComponent<InvisibleResponse>();
            Internals.Add(IR);
            OnlyActiveWhenEnabled(IR);
        } else {
            TranslucentResponse IR = gameObject.AddComponent<TranslucentResponse>();
            Internals.Add(IR);
            OnlyActiveWhenEnabled(IR);
        }
        return new Created(Internals.ToArray());
    }
}
