/*
 * Holds inspector-assigned skin, textures and movies for the GUI script display.
 */
using UnityEngine;

public class ScriptSystemUI : MonoBehaviour
{
	public GUISkin Skin;
	public Texture2D Black;
	public Texture2D NextImage;
	public MovieTexture[] Movies;
}
