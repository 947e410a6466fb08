/*
 * Drives the material's _Paint colour: lit writes Colour with alpha 1, unlit the same colour with
 * alpha 0. Enabling forces the lit state and disabling the unlit one.
 */
using UnityEngine;

public class LightUpResponse : MonoBehaviour {
    public Color Colour = Color.red;
    public float FlashRate;

    private float LastChange = -1;
    private bool LastState;

    private void Start() {
        LightOn();
    }
    private void OnEnable() {
        LastChange = -1;
        LightOn();
    }
    private void OnDisable() {
        LastChange = -1;
        LightOff();
    }

    private void LightOn() {
        LastState = true;
        LastChange = Time.time;
        MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
        MR.material.SetColor("_Paint", new Color(Colour.r,Colour.g,Colour.b,1f));
    }
    private void LightOff() {
        LastState = false;
        LastChange = Time.time;
        MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
        MR.material.SetColor("_Paint", new Color(Colour.r, Colour.g, Colour.b, 0f));
    }

    // Update is called once per frame
    private void Update() {
        if(FlashRate > 0) {
            // Elapsed time times FlashRate passes 1 after 1/FlashRate seconds, so the light
            // toggles at that interval: FlashRate 2 toggles every 0.5 s, and zero or less keeps
            // the current state.
            float TT = (Time.time - LastChange) * FlashRate;
            if(TT > 1) {
                if(LastState) {
                    LightOff();
                } else {
                    LightOn();
                }
            }
        }
    }
}
