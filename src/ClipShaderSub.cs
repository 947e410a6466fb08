using System;
using UnityEngine;

/// <summary>
/// A pair of display shaders: the clipping one replaces the conventional one while the range is
/// clipped.
/// </summary>
[Serializable]
public class ClipShaderSub
{
	public Shader Conventional;
	public Shader Clip;
}
