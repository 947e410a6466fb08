using UnityEngine;
//AreaOfEffect; A 3D or 2D environmental shape that encapsulates an Effect
public class AreaOfEffect : MonoBehaviour{
    
    /// <summary>
    /// Shapes an effect can take.
    /// </summary>
    public enum EffectShape{square,sphere,tunnel}

    public EffectShape Shape = EffectShape.sphere;
    public float Value = 0f;
    public float Size = 1.0f;
    public float InnerPadding = 0.25f;
    public bool PreventClustering;
    public bool PreventCasting;
}
