/*
 * Swaps the renderer's shader for the one on the Tinted resource material and sets its _Tint
 * colour, optionally flashing between ColourA and ColourB. It restores the earlier shader when
 * disabled. The earlier shader is shared through an OriginalMaterial component, so the first
 * recorded shader survives when several such responses are used. Enable, disable and Update do
 * nothing while a DisplayModeBase on the DataCore object is Active.
 */
using UnityEngine;

public class TintResponse : MonoBehaviour {
    public Color ColourA = Color.red;
    public Color ColourB = Color.green;
    public float FlashRate;

    private float LastChange = -1;
    private MeshRenderer MR;
    private bool LastState;
    private Shader OriginalShader;
    private Shader CustomShader = null;
    private DisplayModeBase DMB = null;

    private void Start() {
        // Unity runs OnEnable before Start on an enabled component, so OnEnable has usually
        // swapped the shader already and this capture branch is skipped.
        Material A = (Material)Resources.Load("Materials/Tinted");
        CustomShader = A.shader;
        MR = this.gameObject.GetComponent<MeshRenderer>();
        if(MR.material.shader != A.shader) {
            OriginalShader = MR.material.shader;
            OriginalMaterial OM = this.gameObject.GetComponent<OriginalMaterial>();
            if(OM == null) {
                OM = this.gameObject.AddComponent<OriginalMaterial>();
                OM.OriginalShader = MR.material.shader;
            } else {
                // An existing OriginalMaterial wins over the current shader, which may already be
                // another response's replacement.
                OriginalShader = OM.OriginalShader;
            }
        }
        MR.material.shader = A.shader;
        LightOn();
    }
    private bool DisplayModeActive() {
        // The lookup is cached, but a missing DisplayModeBase leaves DMB null, so the lookup
        // repeats on every call.
        if(DMB == null) {
            DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        }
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
        LastChange = -1;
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
            Material A = (Material)Resources.Load("Materials/Tinted");
            CustomShader = A.shader;
        }
        if(MR.material.shader != CustomShader) {
            MR.material.shader = CustomShader;
        }
        LightOn();
    }
    private void OnDisable() {
        // While display mode is active, the original shader is not restored.
        if(DisplayModeActive()) {
            return;
        }
        LastChange = -1;
        if(OriginalShader != null) {
            MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
            MR.material.shader = OriginalShader;
        }
    }

    private void LightOn() {
        LastState = true;
        LastChange = Time.time;
        MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
        MR.material.SetColor("_Tint", new Color(ColourA.r, ColourA.g, ColourA.b, ColourA.a));

    }
    private void LightOff() {
        LastState = false;
        LastChange = Time.time;
        MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
        MR.material.SetColor("_Tint", new Color(ColourB.r, ColourB.g, ColourB.b, ColourB.a));
    }

    // Update is called once per frame
    private void Update() {
        if(DisplayModeActive()) {
            return;
        }
        // If something else changed the shader while lit, the tint shader and ColourA are put
        // back.
        if(LastState) {
            if(MR.material.shader != CustomShader) {
                MR.material.shader = CustomShader;
                MR.material.SetColor("_Tint", new Color(ColourA.r, ColourA.g, ColourA.b, ColourA.a));
            }
        }
        if(FlashRate > 0) {
            // With FlashRate 4 the colour switches every 0.25 s, a full ColourA-ColourB cycle
            // every 0.5 s; zero or less leaves the current colour.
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
