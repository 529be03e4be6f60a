/*
 * Component that only stores a float scale factor, defaulting to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlideScaling : MonoBehaviour
{
	
	public float Scale=1.0f;
}
