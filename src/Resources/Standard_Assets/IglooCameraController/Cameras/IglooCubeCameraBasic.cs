/*
 * Builds a stereo rig for a fixed number of walls. createCameras makes one parent per wall,
 * rotated by the base class's cameraRotY, and hangs a left-eye and a right-eye Spout camera under
 * it; each camera is either cloned from a prefab or built from bare components. Each camera's name
 * carries a number that is parsed back to decide its eye, and each pair is then registered as one
 * Camera3D with the CameraControl3D on the same object. Sleep, culling-mask and field-of-view
 * calls go to that CameraControl3D or are applied to every camera in the cameras list.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

[RequireComponent(typeof(CameraControl3D))]
public class IglooCubeCameraBasic : IglooSpoutCamera3D
{
    /// <summary>
    /// Child object named Head, made in Start before base.Start() runs.
    /// </summary>
    GameObject head;
    /// <summary>
    /// Wall count. createCameras makes 2 * numWalls cameras and copies this value into
    /// numberOfCameras, which the left/right eye split compares against.
    /// </summary>
    public int numWalls = 4;
    public override void Start()
    {
        head = new GameObject();
        head.name = "Head";
        head.transform.parent = this.gameObject.transform;
        Vector3 pos = this.gameObject.transform.localPosition;
        head.transform.position = new Vector3(pos.x = 0.1f, pos.y += 0.1f, pos.z += 0.1f);
        base.Start();
    }
    public override void Update()
    {
        base.Update();
    }
    public override void createCameras(GameObject cameraPrefab)
    {
        // Even i starts a new wall and creates its parent, and odd i adds the second camera to
        // that same parent, so each pair shares one cameraParent. With numWalls = 4, i runs 0..7,
        // and i = 6 and i = 7 both land under Camera4.
        for (int i = 0; i < (numWalls * 2); i++)
        {
            int camNum = -1;
            // The integer half of i plus one gives the one-based wall number: i = 5 gives 2 + 1 =
            // 3.
            camNum = (int)(i * 0.5f) + 1;
            //cameraParents
            if (i % 2 == 0)
            {
                cameraParent = new GameObject();
                applyParentTransformSettings3D(cameraParent, camNum);
                cameraParentObjects.Add(cameraParent);
            }

            //cameras
            //USE cameraPrefab prefab
            if (useCameraPrefab && cameraPrefab != null)
            {
                // The spawn rotation is replaced below by a zero local rotation, so the camera
                // faces along its parent's forward axis.
                GameObject newCam = Instantiate(cameraPrefab, Vector3.zero, this.transform.rotation) as GameObject;

                if (newCam.GetComponent<Spout.SpoutSender>() == null)
                {
                    Debug.Log("Camera Prefab does not have Spout Component, adding one now");
                    newCam.AddComponent<Spout.SpoutSender>();
                }

                // Each prefab copy would otherwise add another AudioListener to the scene, and
                // Unity expects only one.
                if (newCam.GetComponent<AudioListener>())
                {
                    GameObject.Destroy(newCam.GetComponent<AudioListener>());
                    Debug.Log("IglooSpoutCamera - removing audio listener from camera prefab");
                }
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
                newCam.AddComponent<Camera>();
                newCam.AddComponent<Spout.SpoutSender>();
                newCam.transform.parent = cameraParent.transform;
                newCam.transform.localRotation = Quaternion.Euler(Vector3.zero); //set cam to facing forward relative to parent
                newCam.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                newCam.name = getCameraName3D_sequencial(i);
                newCam.SetActive(true);
                cameras.Add(newCam);
            }

            // In this case neither branch above runs, so the wall parent is created but gets no
            // camera.
            if (useCameraPrefab && cameraPrefab == null)
            {
                Debug.Log("Igloo Camera Controller: You need to attach a Camera to the Camera Prefab");
            }
        }
        // Set here, not in Start. The pairing below, setSleep and setCullingMask all use it, so
        // createCameras must run before them.
        cameraControl3D = GetComponent<CameraControl3D>();
        cameraParentObjects.ForEach(t =>
        {
            Camera3D c3D = new Camera3D();
            foreach (Transform child in t.transform)
            {
                if (child.name.Contains(cameraName))
                {
                    string _cameraNameBase = child.name;
                    // Strips the cameraName prefix to leave the number. With numWalls = 4, left
                    // eyes are named 1..4 and right eyes 6..9, so 4 and below become leftEye and 6
                    // and above become rightEye. A failed parse leaves 0, which matches neither
                    // eye.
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
            cameraControl3D.AddCamera3D(c3D);
        });
    }

    /// <summary>
    /// Empty override, so sender textures are not re-initialised here and the call in
    /// fieldOfViewSet changes nothing for this class.
    /// </summary>
    public override void renderTextureSizeSet(int _width, int _height)
    {
    }

    void applyParentTransformSettings3D(GameObject parentObject, int i)
    {
        parentObject.transform.parent = this.gameObject.transform;
        parentObject.transform.localPosition = new Vector3(0.00f, 0.00f, 0.00f);
        parentObject.name = "Camera" + i.ToString();
        // numberOfCameras is set here, once per wall, before the naming and the eye split read it.
        numberOfCameras = numWalls;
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
    /// Left eyes get the wall number, and right eyes get that number plus 5: i = 0 gives 1, i = 1
    /// gives 6 and i = 7 gives 9.
    /// </summary>
    string getCameraName3D_sequencial(int i)
    {
        string _cameraName = string.Empty;

        int _number;

        _number = (int)(i * 0.5f) + 1;

        if (i % 2 != 0)
        {
            _number += 5;
        }
        _cameraName = cameraName + _number;
        return _cameraName;
    }
    /// <summary>
    /// After waking, reapplies the 3D state stored in cameraControl3D, so a change made while
    /// asleep takes effect.
    /// </summary>
    public override void setSleep(bool state)
    {
        base.setSleep(state);

        if (state == false)
            cameraControl3D.Set3dEnabled(cameraControl3D.is3dEnabled);
    }

    public override void setCullingMask(LayerMask _cullingMask)
    {
        cameraControl3D.SetCullingMasks(_cullingMask, cullingMask3D);
    }

    /// <summary>
    /// Every field-of-view option sets the same 58.7 degree FOV and 1080 render height, and each
    /// camera gets the full viewport rect.
    /// </summary>
    public override void fieldOfViewSet(IglooFieldOfView _iglooFieldOfView)
    {
        iglooFieldOfView = _iglooFieldOfView;
        foreach (GameObject _camera in cameras)
        {
            Rect newRect = new Rect(0, 0, 1, 1);
            float newFOV = 0;

            if (_iglooFieldOfView == IglooFieldOfView.Standard)
            {
                newFOV = 58.7f;
                renderHeight = 1080;
            }
            else if (_iglooFieldOfView == IglooFieldOfView.Wide)
            {
                newFOV = 58.7f;
                renderHeight = 1080;
            }
            else if (_iglooFieldOfView == IglooFieldOfView.SuperWide)
            {
                newFOV = 58.7f;
                renderHeight = 1080;
            }
            _camera.GetComponent<Camera>().rect = newRect;
            _camera.GetComponent<Camera>().fieldOfView = newFOV;
            renderTextureSizeSet(renderWidth, renderHeight);
        }
    }

}
