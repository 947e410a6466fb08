/*
 * Remembers a renderer's shader from before a tint or translucency response replaced it.
 */
using UnityEngine;

public class OriginalMaterial : MonoBehaviour {
    public Shader OriginalShader;
}
