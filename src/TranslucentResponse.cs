/*
 * Works like TintResponse but with the TranslucentAsset resource shader and a single _Tint colour,
 * white at alpha 0.2 by default. It swaps that shader in on enable or start, records the earlier
 * shader through OriginalMaterial and puts it back on disable. Enable and disable are skipped
 * while DisplayModeBase is Active.
 */
using UnityEngine;

public class TranslucentResponse : MonoBehaviour {

    public Color Colour = new Color(1, 1, 1, 0.2f);
    private MeshRenderer MR;
    private Shader OriginalShader;
    private Shader CustomShader = null;
    private DisplayModeBase DMB = null;

    private void Start() {
        Material A = (Material)Resources.Load("Materials/TranslucentAsset");
        CustomShader = A.shader;
        MR = this.gameObject.GetComponent<MeshRenderer>();
        // OnEnable runs before Start, so by now the shader is usually already swapped and this
        // branch is skipped.
        if(MR.material.shader != A.shader) {
            OriginalShader = MR.material.shader;
            OriginalMaterial OM = this.gameObject.GetComponent<OriginalMaterial>();
            if(OM == null) {
                OM = this.gameObject.AddComponent<OriginalMaterial>();
                OM.OriginalShader = MR.material.shader;
            } else {
                // A shader already stored on OriginalMaterial is kept over the current one.
                OriginalShader = OM.OriginalShader;
            }
        }
        MR.material.shader = A.shader;
        LightOn();
    }
    private bool DisplayModeActive() {
        if(DMB == null) {
            DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        }
        // Without a DisplayModeBase, the cached reference stays null and the lookup repeats on
        // each call.
        if(DMB == null) {
            return false;
        }
        if(DMB.Active) {
            return true;
        } else {
            return false;
        }
    }

    private void OnEnable() {
        if(DisplayModeActive()) {
            return;
        }
        if(MR == null) {
            MR = this.gameObject.GetComponent<MeshRenderer>();
        }
        if(OriginalShader == null) {
            OriginalShader = MR.material.shader;
            OriginalMaterial OM = this.gameObject.GetComponent<OriginalMaterial>();
            if(OM == null) {
                OM = this.gameObject.AddComponent<OriginalMaterial>();
                OM.OriginalShader = MR.material.shader;
                OriginalShader = MR.material.shader;
            } else {
                OriginalShader = OM.OriginalShader;
            }
        }
        if(CustomShader == null) {
            Material A = (Material)Resources.Load("Materials/TranslucentAsset");
            CustomShader = A.shader;
        }
        if(MR.material.shader != CustomShader) {
            MR.material.shader = CustomShader;
        }
        // Colour is read only here and in Start, so a later change shows after the next enable.
        LightOn();
    }
    private void OnDisable() {
        if(DisplayModeActive()) {
            return;
        }
        // Disabling while display mode is active leaves the translucent shader in place.
        if(OriginalShader != null) {
            MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
            MR.material.shader = OriginalShader;
        }
    }

    private void LightOn() {
        MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
        MR.material.SetColor("_Tint", new Color(Colour.r, Colour.g, Colour.b, Colour.a));

    }
    private void LightOff() {
        MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
        MR.material.SetColor("_Tint", new Color(Colour.r, Colour.g, Colour.b, Colour.a));
    }

    // Update is called once per frame
    private void Update() {
        // Update does no per-frame work; the colour is applied only on start and enable.
        if(DisplayModeActive()) {
            return;
        }
    }
}
