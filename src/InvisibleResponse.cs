/*
 * While enabled, switches off each Renderer on the object and its children; when disabled,
 * switches them all back on, whatever their earlier state.
 */
using UnityEngine;

public class InvisibleResponse : MonoBehaviour {

    void OnDisable() {
        Renderer[] Rs = gameObject.GetComponentsInChildren<Renderer>();
        foreach(Renderer R in Rs) {
            R.enabled = true;
        }
    }
    void OnEnable() {
        Renderer[] Rs = gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer R in Rs) {
            R.enabled = false;
        }
    }

    private void OnStart() {
        OnEnable();
    }
}
