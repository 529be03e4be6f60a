/*
 * Holds a conventional shader and a clipping shader as one serializable pair.
 */
using System;
using UnityEngine;

[Serializable]
public class ClipShaderSub {
	
	public Shader Conventional;
	public Shader Clip;
}
