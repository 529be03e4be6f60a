/*
 * Builds a stereo rig of numWalls camera pairs, each pair under its own parent rotated for its
 * wall. Even-indexed cameras render into the left Spout sender's texture and odd-indexed ones into
 * the right, each in its own horizontal strip. createCameras names the cameras so the number after
 * cameraName identifies the eye, then parses those names back to fill one Camera3D per parent and
 * registers it with CameraControl3D. renderTextureSizeSet later gives every eye and both senders
 * new textures, and fieldOfViewSet picks the texture height from the field-of-view setting.
 */
using System;
using UnityEngine;
using Igloo;

[RequireComponent(typeof(CameraControl3D))]
public class IglooUnwrapCamera : IglooSpoutCamera3D
{

    public Igloo.SpoutSenderShaderPass spoutSenderLeft;
    public Igloo.SpoutSenderShaderPass spoutSenderRight;
    GameObject head;
    /// <summary>
    /// Number of walls; createCameras makes twice this many cameras, and each viewport is
    /// 1/numWalls of the texture width.
    /// </summary>
    public int numWalls = 4;

    /// <summary>
    /// Creates a child object named Head before base.Start runs, then creates the two senders with
    /// Left and Right appended to cameraName.
    /// </summary>
    override public void Start()
    {
        head = new GameObject();
        head.name = "Head";
        head.transform.parent = gameObject.transform;
        Vector3 localPosition = gameObject.transform.localPosition;
        head.transform.position = new Vector3(localPosition.x + 0.1f, localPosition.y + 0.1f, localPosition.z + 0.1f);
        base.Start();
        spoutSenderLeft.CreateSender(cameraName + "Left");
        spoutSenderRight.CreateSender(cameraName + "Right");
    }

    override public void Update()
    {
        base.Update();
    }

    override public void createCameras(GameObject cameraPrefab)
    {

        // Index i walks both eyes of each wall: camNum = i/2 + 1, so i = 0 and 1 give wall 1, and
        // i = 2 and 3 give wall 2. The parent is created on even i only, so the odd camera
        // attaches to the same cameraParent made one step earlier.
        for (int i = 0; i < numWalls * 2; ++i)
        {
            int camNum = -1;
            camNum = (int)(i * 0.5f) + 1;
            if (i % 2 == 0)
            {
                cameraParent = new GameObject();
                applyParentTransformSettings3D(cameraParent, camNum);
                cameraParentObjects.Add(cameraParent);
            }
            if (useCameraPrefab == true && cameraPrefab != null)
            {
                GameObject cam = Instantiate (cameraPrefab, Vector3.zero, transform.rotation);
                Camera cmr = cam.GetComponent<Camera> ();
                cmr.allowHDR = false;
                // Prefab copies have any AudioListener removed, so the rig adds no listeners to
                // the scene.
                if (cam.GetComponent<AudioListener>()) {
                    Destroy (cam.GetComponent<AudioListener>());
                    Debug.Log("IglooSpoutCamera - removing audio listener from camera prefab");
                }
                
                // The wall number picks the strip: with four walls, camNum 3 gives a rect at x 0.5
                // with width 0.25 and full height.
                cmr.rect = getViewportRect(camNum - 1, numWalls);
                HorizontalFieldOfView fov = cam.AddComponent<HorizontalFieldOfView>();
                fov.horitzonalFieldOfView = 90f;
                if (i % 2 == 0)
                {
                    cmr.targetTexture = spoutSenderLeft.camTexture;
                }
                else
                {
                    cmr.targetTexture = spoutSenderRight.camTexture;
                }
                
                cam.transform.parent = cameraParent.transform;
                cam.transform.localRotation = Quaternion.Euler (Vector3.zero);
                cam.transform.localPosition = new Vector3 (0f, 0f, 0f);
                cam.name = getCameraName3D_sequencial(i);
                cam.SetActive (true);
                cameras.Add (cam);
            }
            if (useCameraPrefab == false)
            {
                GameObject cam = new GameObject ();
                Camera cmr = cam.AddComponent<Camera> ();
                cmr.allowHDR = false;
                cmr.rect = getViewportRect(camNum - 1, numWalls);
                HorizontalFieldOfView fov = cam.AddComponent<HorizontalFieldOfView>();
                fov.horitzonalFieldOfView = 90f;
                if (i % 2 == 0)
                {
                    cmr.targetTexture = spoutSenderLeft.camTexture;
                }
                else
                {
                    cmr.targetTexture = spoutSenderRight.camTexture;
                }
                
                cam.transform.parent = cameraParent.transform;
                cam.transform.localRotation = Quaternion.Euler (Vector3.zero);
                cam.transform.localPosition = new Vector3(0f, 0f, 0f);
                cam.name = getCameraName3D_sequencial(i);
                cam.SetActive (true);
                cameras.Add (cam);
            }

            // A missing prefab only logs; no camera is made for this index, although the parent
            // was still created.
            if (useCameraPrefab == true && cameraPrefab == null) {
                Debug.Log ("Igloo Camera Controller: You need to attach a Camera to the Camera Prefab");
            }
        }
        cameraControl3D = (CameraControl3D)GetComponent<CameraControl3D>();
        cameraParentObjects.ForEach(t =>
        {
            Camera3D cam3D = new Camera3D();
            // t == parent object - holds Left and RightCamera
            foreach (Transform child in t.transform)
            {
                // child == Left and Right Camera
                if (child.name.Contains(cameraName))
                {
                    string childName = child.name;
                    // Takes everything after the cameraName prefix as the number, so a right eye
                    // of wall 1 yields 6.
                    string camNumStr = childName.Substring(cameraName.Length, (childName.Length - cameraName.Length));
                    int camNum;
                    // On a failed parse camNum stays 0, which matches neither check below, so the
                    // child is left out of the Camera3D.
                    if (!int.TryParse(camNumStr, out camNum))
                    {
                        Debug.LogError("IglooSpoutCamera - String could not be parsed" + childName);
                    }
                    // numberOfCameras equals numWalls, set in applyParentTransformSettings3D;
                    // numbers up to it are left eyes and higher ones are right eyes.
                    if ((camNum > 0) && (camNum <= numberOfCameras))
                    {
                        cam3D.leftEye = child.GetComponent<Camera>();
                    }
                    if ((camNum > 0) && (camNum > numberOfCameras))
                    {
                        cam3D.rightEye = child.GetComponent<Camera>();
                    }
                }

            }
            cameraControl3D.AddCamera3D(cam3D);
        });
    }

    /// <summary>
    /// Each eye of every Camera3D gets one of two shared textures with a 24-bit depth buffer,
    /// replacing the targets set in createCameras. The senders are then pointed at the same
    /// textures so they publish what the eyes draw.
    /// </summary>
    override public void renderTextureSizeSet(int _width, int _height)
    {
        RenderTexture textureLeft = new RenderTexture(_width, _height, 24);
        RenderTexture textureRight = new RenderTexture(_width, _height, 24);

        cameraControl3D.cameras3D.ForEach(t =>
        {
            if (t.leftEye.transform.GetComponent<Camera>() != null)
            {
                t.leftEye.transform.GetComponent<Camera>().targetTexture = textureLeft;
            }

            if (t.rightEye.transform.GetComponent<Camera>() != null)
            {
                t.rightEye.transform.GetComponent<Camera>().targetTexture = textureRight;
            }
        });
        spoutSenderLeft.camTexture = textureLeft;
        spoutSenderRight.camTexture = textureRight;
    }

    /// <summary>
    /// Width stays 8000 and only the height changes, so with four walls each strip is 2000 pixels
    /// wide. Values not listed store the setting without resizing.
    /// </summary>
    override public void fieldOfViewSet(IglooFieldOfView _iglooFieldOfView)
    {
        iglooFieldOfView = _iglooFieldOfView;
        switch (iglooFieldOfView)
        {
            case IglooFieldOfView.Standard:
            {
                renderTextureSizeSet(8000, 1000);
                break;
            }
            case IglooFieldOfView.Wide:
            {
                renderTextureSizeSet(8000, 1200);
                break;
            }
            case IglooFieldOfView.SuperWide:
            {
                renderTextureSizeSet(8000, 1400);
                break;
            }

        }
    }


    /// <summary>
    /// i is the 1-based wall number; the parent is named Camera plus i and rotated about y by
    /// cameraRotY(i - 1). This also sets numberOfCameras, which the name parsing in createCameras
    /// compares against.
    /// </summary>
    private void applyParentTransformSettings3D (GameObject parentObject, int i)
    {
        parentObject.transform.parent = gameObject.transform;
        parentObject.transform.localPosition = new Vector3(0f, 0f, 0f);
        parentObject.name = "Camera" + i.ToString ();
        numberOfCameras = numWalls;
        parentObject.transform.localRotation = Quaternion.Euler (0f, cameraRotY(i - 1), 0f);
    }

    private string getCameraName3D_leftRight(int i)
    {
        string fullName = string.Empty;
        string letter;
        int iMod;
        if (i % 2 == 0)
        {
            letter = "L";
            iMod = (int)(i * 0.5f) + 1;
        }
        else
        {
            letter = "R";
            iMod = (int)(i * 0.5f) + 1;
        }
        fullName = cameraName + iMod.ToString() + letter;
        return fullName;
    }

    /// <summary>
    /// Names each left eye cameraName plus its wall number, and each right eye the wall number plus
    /// 5. With four walls, i = 0 gives 1, i = 1 gives 6 and i = 7 gives 9. The parsing in
    /// createCameras relies on these suffixes to tell the eyes apart.
    /// </summary>
    private string getCameraName3D_sequencial(int i)
    {
        string fullName = string.Empty;
        int iMod = (int)(i * 0.5f) + 1;
        if (i % 2 != 0)
        {
            iMod += 5;
        }
        fullName = cameraName + iMod.ToString();
        return fullName;
    }

    /// <summary>
    /// After the base handling, waking reapplies CameraControl3D's current 3D enabled flag to the
    /// eyes.
    /// </summary>
    override public void setSleep(bool state)
    {
        base.setSleep(state);
        if (state == false)
        {
            cameraControl3D.Set3dEnabled(cameraControl3D.is3dEnabled);
        }
    }

    /// <summary>
    /// Does not call the base method; passes the mask together with cullingMask3D to
    /// CameraControl3D.
    /// </summary>
    override public void setCullingMask(LayerMask _cullingMask)
    {
        cameraControl3D.SetCullingMasks(_cullingMask, cullingMask3D);
    }

    /// <summary>
    /// Splits the target into numCams equal full-height strips. i is 0-based, so i = 1 of 4 gives x
    /// 0.25 and width 0.25.
    /// </summary>
    public Rect getViewportRect (int i, int numCams)
    {
        float w = 1f / numCams;
        float h = 1f;
        float x = i * w;
        float y = 0f;
        Rect rect = new Rect (x, y, w, h);
        return rect;
    }

    override public void set3dEnabled(bool state)
    {
        base.set3dEnabled(state);
    }


}
