using System;
using UnityEngine;

/// <summary>
/// One entry of the fader's swap list: materials using the shader named OriginalShaderName fade
/// with TargetShader, through its colour property AlphaColour (e.g. "_Color").
/// </summary>
[Serializable]
public class ShaderSwapOld
{
	public string OriginalShaderName;
	public Shader TargetShader;
	public string AlphaColour = "_Color";
}
