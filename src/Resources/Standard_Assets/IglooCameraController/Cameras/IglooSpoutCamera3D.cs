/*
 * Extends the Spout camera into a stereo rig. createCameras builds numberOfCameras parents, each
 * rotated by cameraRotY and holding a left-eye and a right-eye camera; on the no-prefab path each
 * camera gets a Spout sender, a fisheye effect and a CameraPerspectiveEditor. Eye roles are
 * encoded in each camera's numeric name and decoded afterwards to pair the cameras into Camera3D
 * entries on the required CameraControl3D component. The 3D setters, sleep handling and culling
 * masks all go through that CameraControl3D, so createCameras must run before them. While the
 * camera is asleep, a 3D on/off change is only stored and is applied on wake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(CameraControl3D))]
public class IglooSpoutCamera3D : IglooSpoutCamera
{
    /// <summary>
    /// Second mask handed to CameraControl3D.SetCullingMasks alongside the main culling mask.
    /// </summary>
    public LayerMask cullingMask3D;

    /// <summary>
    /// Keeps Update from checking cameraControl3D before Start has finished.
    /// </summary>
    bool startComplete = false;

    /// <summary>
    /// Parent of the pair being built. It is set on even loop steps and reused by the odd step that
    /// follows.
    /// </summary>
    protected GameObject cameraParent;
    /// <summary>
    /// One entry per pair, in creation order, walked after the loop to build the Camera3D list.
    /// </summary>
    protected List<GameObject> cameraParentObjects = new List<GameObject>();

    protected CameraControl3D cameraControl3D;


    public override void Start()
    {
        base.Start();
        startComplete = true;
    }

    public override void Update()
    {
        base.Update();
        if (startComplete)
            if (cameraControl3D == null)
                Debug.LogError("cameraControl3D object is null");
    }

    public CameraControl3D CameraControl3D
    {
        get { return cameraControl3D; }
    }

    public override void createCameras(GameObject cameraPrefab)
    {
        // Two cameras per screen: even i is the left eye and odd i is the right eye of the same
        // parent.
        for (int i = 0; i < (numberOfCameras * 2); i++)
        {

            //cameraParents
            if (i % 2 == 0)
            {
                cameraParent = new GameObject();
                // One-based pair number: i = 4 gives 2 + 1 = 3, so the parent is named Camera3.
                int camNum = (int)(i * 0.5f) + 1;
                applyParentTransformSettings3D(cameraParent, camNum);
                cameraParentObjects.Add(cameraParent);
            }

            //cameras
            //USE cameraPrefab prefab
            if (useCameraPrefab && cameraPrefab != null)
            {
                Debug.Log("Using Prefab");
                GameObject newCam = Instantiate(cameraPrefab, Vector3.zero, this.transform.rotation) as GameObject;

                if (newCam.GetComponent<Spout.SpoutSender>() == null)
                {
                    Debug.Log("Camera Prefab does not have Spout Component, adding one now");
                    newCam.AddComponent<Spout.SpoutSender>();
                }

                // Checks the prefab asset, not the copy, so a copy whose prefab already has
                // IglooFisheye keeps that component.
                if (cameraPrefab.GetComponent<IglooFisheye>() == null)
                {
                    Debug.Log("Camera Prefab does not have FishEye Component, adding one now");
                    UnityStandardAssets.ImageEffects.IglooFisheye _fish = newCam.AddComponent<UnityStandardAssets.ImageEffects.IglooFisheye>();
                    _fish.fishEyeShader = Shader.Find("IglooFisheyeShader");
                }

                if (newCam.GetComponent<AudioListener>())
                {
                    GameObject.Destroy(newCam.GetComponent<AudioListener>());
                    Debug.Log("IglooSpoutCamera - removing audio listener from camera prefab");
                }

                // Assumes the prefab has a Camera component; HDR is turned off on every eye
                // camera.
                newCam.GetComponent<Camera>().allowHDR = false;
                newCam.AddComponent<CameraPerspectiveEditor>();
                newCam.transform.parent = cameraParent.transform;
                newCam.transform.localRotation = Quaternion.Euler(Vector3.zero); //set cam to facing forward relative to parent
                newCam.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                newCam.name = getCameraName3D_sequencial(i);
                newCam.SetActive(true);
                cameras.Add(newCam);
            }

            //NO Prefab USED
            if (!useCameraPrefab)
            {
                GameObject newCam = new GameObject();
                var cam = newCam.AddComponent<Camera>();
                cam.allowHDR = false;
                newCam.AddComponent<CameraPerspectiveEditor>();
                var fishEye = newCam.AddComponent<UnityStandardAssets.ImageEffects.IglooFisheye>();
                fishEye.fishEyeShader = Shader.Find("IglooFisheyeShader");
                newCam.AddComponent<Spout.SpoutSender>();
                newCam.transform.parent = cameraParent.transform;
                newCam.transform.localRotation = Quaternion.Euler(Vector3.zero); //set cam to facing forward relative to parent
                newCam.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                newCam.name = getCameraName3D_sequencial(i);
                newCam.SetActive(true);
                cameras.Add(newCam);
            }

            // This only logs: no camera is made for this step, but the pair's parent still exists.
            if (useCameraPrefab && cameraPrefab == null)
            {
                Debug.Log("Igloo Camera Controller: You need to attach a Camera to the Camera Prefab");
            }

        }
        // RequireComponent on this class keeps a CameraControl3D on the object.
        if (GetComponent<CameraControl3D>())
            cameraControl3D = GetComponent<CameraControl3D>();

        cameraParentObjects.ForEach(t =>
        {
            Camera3D c3D = new Camera3D();
            foreach (Transform child in t.transform)
            {
                if (child.name.Contains(cameraName))
                {
                    string _cameraNameBase = child.name;
                    // Takes what follows the cameraName prefix and parses it. With numberOfCameras
                    // = 3, names 1..3 go to leftEye and 4..6 go to rightEye. A failed parse leaves
                    // 0, which is assigned to neither eye.
                    string _substring = _cameraNameBase.Substring(cameraName.Length, _cameraNameBase.Length - cameraName.Length);
                    int _cameraLetter = 0;

                    if (!int.TryParse(_substring, out _cameraLetter))
                        Debug.LogError("IglooSpoutCamera - String could not be parsed" + _cameraNameBase);

                    if (_cameraLetter > 0 && _cameraLetter <= numberOfCameras)
                    { c3D.leftEye = child.GetComponent<Camera>(); }

                    if (_cameraLetter > 0 && _cameraLetter > numberOfCameras)
                    { c3D.rightEye = child.GetComponent<Camera>(); }
                }
            }
            if (c3D != null)
                cameraControl3D.AddCamera3D(c3D);
            else
                Debug.LogError("cameraControl3D is NULL");
        });
    }

    /// <summary>
    /// Virtual hook used by renderTextureSizeSet. Each sender gets _Width / numberOfCameras by
    /// _Height, for example 5760 / 3 = 1920.
    /// </summary>
    public virtual void spoutDimensionsSet(int _Width, int _Height)
    {
        foreach (GameObject _camera in cameras)
        {
            _camera.GetComponent<Spout.SpoutSender>().InitailiseTexture(_Width / numberOfCameras, _Height);
        }
    }

    /// <summary>
    /// Does not call the base, so only the Spout sender sizes change here.
    /// </summary>
    public override void renderTextureSizeSet(int _width, int _height)
    {
        spoutDimensionsSet(_width, _height);
    }

    public override void fieldOfViewSet(IglooFieldOfView _iglooFieldOfView)
    {
        base.fieldOfViewSet(_iglooFieldOfView);
    }

    void applyParentTransformSettings3D(GameObject parentObject, int i)
    {
        parentObject.transform.parent = this.gameObject.transform;
        parentObject.transform.localPosition = new Vector3(0.00f, 0.00f, 0.00f);
        parentObject.name = "Camera" + i.ToString();
        parentObject.transform.localRotation = Quaternion.Euler(0.00f, cameraRotY(i - 1), 0.00f);
    }
    /// <summary>
    /// Builds pair-style names with an L or R suffix: i = 3 gives cameraName + "2R".
    /// </summary>
    string getCameraName3D_leftRight(int i)
    {
        string _cameraName = string.Empty;
        string _letter = string.Empty;
        int _number;

        if (i % 2 == 0)
        {
            _letter = "L";
            _number = (int)(i * 0.5f) + 1;
        }
        else
        {
            _letter = "R";
            _number = (int)(i * 0.5f) + 1;
        }
        _cameraName = cameraName + _number + _letter;
        return _cameraName;
    }
    /// <summary>
    /// Right eyes are offset by numberOfCameras so that each name is unique and the parse in
    /// createCameras can split them: with 3 pairs, i = 1 gives 4 and i = 5 gives 6.
    /// </summary>
    string getCameraName3D_sequencial(int i)
    {
        string _cameraName = string.Empty;

        int _number;

        _number = (int)(i * 0.5f) + 1;

        if (i % 2 != 0)
        {
            _number += numberOfCameras;
        }
        _cameraName = cameraName + _number;
        return _cameraName;
    }

    /// <summary>
    /// While asleep, the value is only stored in is3dEnabled, and setSleep(false) applies it.
    /// </summary>
    public virtual void set3dEnabled(bool state)
    {
        if (!IsSleep)   //if the camera is not sleeping
            cameraControl3D.Set3dEnabled(state);
        else if (IsSleep)   //if the camera is sleeping
            cameraControl3D.is3dEnabled = state;     //save the new state but don't set it. Let the camera set it when it wakes up.
    }

    public void set3dSeparation(float value)
    {
        if (cameraControl3D != null)
            cameraControl3D.eyeSpacing = value;
        else
            Debug.LogError("cameraControl3D object is null");
    }

    /// <summary>
    /// cameraControl3D must already be set by createCameras, as for set3dInvert.
    /// </summary>
    public void set3dLensShift(float value)
    {
        cameraControl3D.lensShift = value;
    }

    public void set3dInvert()
    {
        cameraControl3D.Invert();
    }

    public override void setSleep(bool state)
    {
        base.setSleep(state);

        // On waking, applies the last stored 3D state, including any change made while asleep.
        if (state == false)
            cameraControl3D.Set3dEnabled(cameraControl3D.is3dEnabled);
    }

    public override void setCullingMask(LayerMask _cullingMask)
    {
        // Mask assignment is left to CameraControl3D, which receives both the given mask and
        // cullingMask3D.
        cameraControl3D.SetCullingMasks(_cullingMask, cullingMask3D);
    }
}
