/*
 * Computes GUI scale factors from screen DPI times a zoom level loaded from PlayerPrefs, and
 * reports the screen size in scaled units.
 */
using UnityEngine;

public class ScaleDetails {
	public float Scaling = 1;
	public float ScreenWidth = Screen.width;
	public float ScreenHeight = Screen.height;
	
	public float Offset(float Off) {
		return Off/Scaling;
	}
}

public class UIScaling {
	
	public static float ZoomLevel = 1;
	
	static UIScaling() {
		if(PlayerPrefs.HasKey("ZoomLevel")) {
			ZoomLevel = PlayerPrefs.GetFloat("ZoomLevel");
		}
	}
	
	public static ScaleDetails Scale(float xbase, float ybase) {
		ScaleDetails Scale = new ScaleDetails();
		// A 96 DPI baseline is used: at 192 DPI and zoom 1, Scaling is 2, so a 1920-pixel width is
		// reported as 960. An unknown DPI of 0 falls back to 1.
		float Scaling = Screen.dpi/96f;
		if(Screen.dpi == 0) {
			Scaling = 1;
		}
		Scaling *= ZoomLevel;
		// Translating to the pivot, scaling, then translating back makes the GUI scale around
		// (xbase, ybase) rather than the screen origin.
		GUI.matrix = Matrix4x4.TRS(new Vector3(xbase, ybase, 0), Quaternion.identity, new Vector3(1, 1, 1));
		GUI.matrix *= Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Scaling, Scaling, 1));
		GUI.matrix *= Matrix4x4.TRS(new Vector3(-xbase, -ybase, 0), Quaternion.identity, new Vector3(1, 1, 1));
		Scale.Scaling = Scaling;
		Scale.ScreenWidth = Screen.width/Scaling;
		Scale.ScreenHeight = Screen.height/Scaling;
		return Scale;
	}
	
	public static ScaleDetails ScaleDetail() {
		ScaleDetails Scale = new ScaleDetails();
		// Uses a 160 DPI baseline and leaves GUI.matrix untouched.
		float Scaling = Screen.dpi/160f;
		if(Screen.dpi == 0) {
			Scaling = 1;
		}
		Scaling *= ZoomLevel;
		Scale.Scaling = Scaling;
		Scale.ScreenWidth = Screen.width/Scaling;
		Scale.ScreenHeight = Screen.height/Scaling;
		return Scale;
	}
	
	public static float SliderBarPercentage(ScaleDetails SD, float xoffset, float width, float pointer) {
		// With Scaling 2, xoffset 10, width 100 and pointer 70, the result is ((70 - 20) / 100) *
		// 2 = 1.0.
		return ((pointer-(xoffset*SD.Scaling))/width)*SD.Scaling;
	}
}
