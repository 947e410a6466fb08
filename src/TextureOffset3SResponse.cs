/*
 * Sets the vertical offset of the main texture to PrimaryOffset while the primary property equals
 * PrimaryValue. Failing that, it uses SecondaryOffset while the secondary equals SecondaryValue,
 * and otherwise goes back to the offset read in Start.
 */
using UnityEngine;

public class TextureOffset3SResponse : MonoBehaviour, ISharedPropertyUser {
    public string PrimaryProperty;
    public string PrimaryValue;
    public float PrimaryOffset;
    public string SecondaryProperty;
    public string SecondaryValue;
    public float SecondaryOffset;
    
    private SharedProperty Primary;
    private SharedProperty Secondary;
    
    private float DefaultOffset;
    
    void Start () {
        Primary=InteractionSystem.Depend(gameObject,this,PrimaryProperty);
        Secondary=InteractionSystem.Depend(gameObject,this,SecondaryProperty);
        DefaultOffset=GetComponent<Renderer>().material.GetTextureOffset("_MainTex").y;
    }
    
    private void SetOffset(float Off) {
        // The horizontal offset is always written as 0, so a starting offset of (0.3, 0.5) comes
        // back as (0, 0.5).
        GetComponent<Renderer>().material.SetTextureOffset("_MainTex",new Vector2(0,Off));
    }
    
    public void PropertyUpdated() {
        if (Primary.Value==PrimaryValue) {
            SetOffset(PrimaryOffset);
            return;
        }
        if (Secondary.Value==SecondaryValue) {
            SetOffset(SecondaryOffset);
            return;
        }
        SetOffset(DefaultOffset);
    }
}
