/*
 * Tints the renderer's materials with OnColor when one shared property's value is exactly "1", and
 * with OffColor otherwise, so "1.0" gives OffColor. The property is looked up once in Start, and
 * PropertyUpdated is applied if it was found.
 */
using UnityEngine;

public class ChangeColourResponse : MonoBehaviour, ISharedPropertyUser {
    
    public string Property;
    public Color OffColor=new Color(1,0,0,1);
    public Color OnColor=new Color(0,1,0,1);
    public string ShaderColorName="_Tint";
    
    private SharedProperty Prop;
    
    void Start() {
        Prop=InteractionSystem.Depend(gameObject,this,Property);
        if (Prop!=null) PropertyUpdated();
    }
    
    private void SetColour(Color C) {
        // Only materials whose shader has a property named ShaderColorName are changed; the others
        // are skipped.
        for (int i=0;i<GetComponent<Renderer>().materials.Length;i++) {
            if (GetComponent<Renderer>().materials[i].HasProperty(ShaderColorName)) {
                GetComponent<Renderer>().materials[i].SetColor(ShaderColorName,C);
            }
        }
    }
    
    public void PropertyUpdated() {
        if (Prop.Value=="1") {
            SetColour(OnColor);
        } else {
            SetColour(OffColor);
        }
    }
}
