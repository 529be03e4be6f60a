/*
 * Serializable description of one display mode: its materials, scale images, texture slide, view
 * style, default range and range type, lookup tables, hotkey and links to other modes by name.
 * Modes sort by Name through string.CompareTo, which is culture-sensitive, and a null other
 * throws.
 */
using System;
using UnityEngine;

[Serializable]
public class DisplayModeInfo:IComparable <DisplayModeInfo> {
	
	public Texture2D Logo;
	
	public enum TextureSlide {none,xaxis,yaxis}
	public enum OverlayMode {none,scale}
	public enum ViewStyle {glow,alphasaturation,plain}
	public enum RangeType {floating,zeroup,zerodown,zerocenter,fixedrange,lockedrange}
	
	public string Name=string.Empty;
	public string Title=string.Empty;
	
	public Material VariableMaterial;
	public Material VariableMaterialUV2;
	public Material DifferentialMaterial;
	
	public string SubModeOf=string.Empty;
	
	public bool ReplaceOthers=true;
	public KeyCode Hotkey=KeyCode.Alpha0;
		
	public Texture2D ScaleImage;
	public Texture2D DifferentialScaleImage;
		
	public TextureSlide Slide;
	public float SlideScale=0.01f;
	public OverlayMode Overlay;
		
	public ViewStyle Style=ViewStyle.plain;
	public Vector2 DefaultRange=new Vector2(0f,100f);
	public RangeType RangeStyle=RangeType.zeroup;
	public string[] SubModes;
	
	public ColourLookupTable ColourLookup;
	public IconLookupTable IconLookup;
	
	public bool AdditionalData;
	
	public int CompareTo(DisplayModeInfo other) {
		return Name.CompareTo(other.Name);
	}
}
