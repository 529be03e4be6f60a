/*
 * Drives stereo rendering for a list of left/right camera pairs. Each frame while 3D is on, it
 * turns the 0-1 eyeSpacing and lensShift sliders into opposite horizontal eye offsets and lens
 * shifts. Turning 3D off zeroes both and disables every right-eye camera. isInverted flips the
 * sign of both effects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CameraControl3D : MonoBehaviour
{
	[Range(0f, 1f)]
	public float eyeSpacing;
	[Range(0f, 1f)]
	public float lensShift;
	public float eyeSpacingMax = 0.3f;
	public float lensShiftMax = 0.1f;
	
	public bool isInverted;

	[HideInInspector]
	public List<Camera3D> cameras3D = new List<Camera3D>();
	[HideInInspector]
	public bool is3dEnabled = true;
	
	/// <summary>
	/// Runs every frame, so a value passed straight to either setter is replaced on the next frame
	/// by eyeSpacing or lensShift.
	/// </summary>
	void Update ()
	{
		if (is3dEnabled)
		{
			SetEyeSpacingHorizontal(eyeSpacing, isInverted);
			SetLensShiftHorizontal(lensShift, isInverted);
		}
	}

	public void AddCamera3D(Camera3D camera)
	{
		cameras3D.Add(camera);
	}
	
	public void SetEyeSpacingHorizontal(float value, bool invert)
	{
		value *= eyeSpacingMax;
		if (invert)
		{
			value *= -1f;
		}
		
		// Halved so the eyes sit symmetrically about the pair's origin. For example, eyeSpacing
		// 0.5 gives 0.15, each eye moves 0.075, and the eyes end 0.15 apart. Inversion swaps which
		// eye sits on the left.
		value *= 0.5f;
		cameras3D.ForEach(t =>
		{
			t.leftEye.transform.localPosition = new Vector3
			(
				-value,
				t.leftEye.transform.localPosition.y,
				t.leftEye.transform.localPosition.z
			);
			t.rightEye.transform.localPosition = new Vector3
			(
				value,
				t.rightEye.transform.localPosition.y,
				t.rightEye.transform.localPosition.z
			);
		});
	}
	
	public void SetLensShiftHorizontal(float value, bool invert)
	{
		value *= lensShiftMax;
		if (invert)
		{
			value *= -1f;
		}

		// Eyes without a CameraPerspectiveEditor are skipped. With lensShift 1, the left eye gets
		// +0.1 and the right eye -0.1.
		cameras3D.ForEach(t =>
		{
			if (t.leftEye.transform.GetComponent<CameraPerspectiveEditor>() != null)
			{
				t.leftEye.transform.GetComponent<CameraPerspectiveEditor>().lensShift = new Vector2(value, 0f);
			}

			if (t.rightEye.transform.GetComponent<CameraPerspectiveEditor>() != null)
			{
				t.rightEye.transform.GetComponent<CameraPerspectiveEditor>().lensShift = new Vector2(-value, 0f);
			}
		});
	}

	public void Invert()
	{
		isInverted = !isInverted;
	}

	public void Set3dEnabled(bool state)
	{
		is3dEnabled = state;
		if (!is3dEnabled)
		{
			SetEyeSpacingHorizontal(0f, isInverted);
			SetLensShiftHorizontal(0f, isInverted);
			cameras3D.ForEach(t =>
			{
				t.rightEye.transform.GetComponent<Camera>().enabled = false;
			});
		}

		// Right eyes render again here, and Update restores spacing and shift on the next frame.
		if (is3dEnabled)
		{
			cameras3D.ForEach(t =>
			{
				t.rightEye.transform.GetComponent<Camera>().enabled = true;
			});
		}
	}
	
	public void SetCullingMasks(LayerMask _cullingMask, LayerMask _cullingMask3D)
	{
		cameras3D.ForEach(t =>
		{
			t.rightEye.transform.GetComponent<Camera>().cullingMask = _cullingMask3D;
			t.leftEye.transform.GetComponent<Camera>().cullingMask = _cullingMask;
		});
	}
}

[System.Serializable]
public class Camera3D
{
	public Camera leftEye;
	public Camera rightEye;
}
