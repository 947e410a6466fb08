/*
 * Holds GUI assets set in the inspector; ScriptSystem and comment steps read its Skin.
 */
using UnityEngine;

public class ScriptSystemUI : MonoBehaviour
{
	public GUISkin Skin;

	public Texture2D Black;
	public Texture2D NextImage;

	public MovieTexture[] Movies;
}
