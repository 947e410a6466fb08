using UnityEngine;

/// <summary>
/// Colours this object's renderer upon Start based on Colour.
/// </summary>
public class Colourise : MonoBehaviour {

    public Color Colour;
    public string ShaderProperty="_Color";
    void Start()
    {
        // Setting .material gives this renderer its own material copy, so other objects sharing it
        // keep their colour.
        gameObject.GetComponent<Renderer>().material.SetColor(ShaderProperty, Colour);
    }
	
}
