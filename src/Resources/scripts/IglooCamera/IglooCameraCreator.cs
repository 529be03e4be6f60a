/*
 * Creates and swaps the active camera rig from a list of prefabs, driven by command-line arguments
 * at start-up and by OSC messages at run time. Start registers the OSC handlers and picks the
 * first rig. Each creation destroys the old IglooCamera, instantiates the prefab, points its
 * FollowObjectTransform at a target and reports the new source over OSC. The activeCamera field
 * stops the same type being built twice in a row, and isSetup decides when a Spout reset message
 * follows a change.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using UnityEngine.SceneManagement;

public class IglooCameraCreator : MonoBehaviour
{
    /// <summary>
    /// Values 0 to 4 are used as indices into iglooCameras, so that array must follow this order;
    /// None is the starting value meaning no rig is active.
    /// </summary>
    public enum CameraType
    {
        Cylinder,
        Cube,
        Unwrap,
        Cylinder6,
        Cube3,
        None
    }
    public CameraType defaultCamera;
    public GameObject[] iglooCameras;
    public Transform followTransform;
    OscIn oscIn;
    OscOut oscOut;

    CameraType activeCamera = CameraType.None;
    /// <summary>
    /// Stays false during the start-up creation, so a Spout reset is sent then only when
    /// -iglooSpoutReset was given.
    /// </summary>
    bool isSetup = false;
    bool isSendSpoutResetOnStart = false;
    void Start()
    {
        bool senderExists = DoesSpoutSenderExist();
        oscIn = IglooOSC.Instance.oscIn;
        // Float messages go to CreateCamera(float): negative values are ignored, and 2.7 truncates
        // to 2, which is Unwrap.
        oscIn.MapFloat("/gameEngine/setCameraType", CreateCamera);
        // Replies with /sourceCreated for 1 and /sourceClosed for 0; other values send nothing.
        oscIn.MapInt("/gameEngine/getSourceInfo", SendCameraData);
        oscOut = IglooOSC.Instance.oscOutWarper;
        if (!senderExists)
            CreateDefaultCamera();

        isSetup = true;
    }

    void CreateDefaultCamera()
    {
        isSendSpoutResetOnStart = ReadCommandLineArgs.ArgumentExists("-iglooSpoutReset");

        // The flags are checked in this order, so if several are given the last match wins:
        // -setVsync0 with -setVsync2 ends at 2.
        if (ReadCommandLineArgs.ArgumentExists("-setVsync0"))
            QualitySettings.vSyncCount = 0;

        if (ReadCommandLineArgs.ArgumentExists("-setVsync1"))
            QualitySettings.vSyncCount = 1;

        if (ReadCommandLineArgs.ArgumentExists("-setVsync2"))
            QualitySettings.vSyncCount = 2;


        // A recognised camera type here returns early and overrides defaultCamera; an unknown
        // value falls through to defaultCamera.
        string camType = ReadCommandLineArgs.GetValueFollowingArgument("-iglooCameraType");
        if (!string.IsNullOrEmpty(camType))
            switch (camType)
            {
                case "Cylinder":
                    Debug.Log("CylinderCam argument found");
                    CreateCamera(0);
                    return;

                case "Cube":
                    Debug.Log("CubeCam argument found");
                    CreateCamera(1);
                    return;

                case "Unwrap":
                    Debug.Log("Unwrap argument found");
                    CreateCamera(2);
                    return;

                case "Cylinder6":
                    Debug.Log("Cylinder6 argument found");
                    CreateCamera(3);
                    return;

                case "Cube3":
                    Debug.Log("Cube3 argument found");
                    CreateCamera(4);
                    return;

                default:
                    break;
            }

        switch (defaultCamera)
        {
            // None builds no camera.
            case CameraType.None:
                {
                    Debug.Log("IglooCameraCreator - DefaultCamera is - None");
                    break;

                }
            case CameraType.Cylinder:
                {
                    Debug.Log("IglooCameraCreator - DefaultCamera is - Cylinder");
                    CreateCamera(0);
                    break;

                }
            case CameraType.Cube:
                {
                    Debug.Log("IglooCameraCreator - DefaultCamera is - Cube");
                    CreateCamera(1);
                    break;

                }
            case CameraType.Unwrap:
                {
                    Debug.Log("IglooCameraCreator - DefaultCamera is - CylinderUnwrap");
                    CreateCamera(2);
                    break;

                }

            case CameraType.Cylinder6:
                {
                    Debug.Log("IglooCameraCreator - DefaultCamera is - Cylinder6");
                    CreateCamera(3);
                    break;

                }

            case CameraType.Cube3:
                {
                    Debug.Log("IglooCameraCreator - DefaultCamera is - Cube3");
                    CreateCamera(4);
                    break;

                }

            default:
                break;
        }
    }

    public void CreateCamera(int index)
    {
        // activeCamera starts at None, so any index from 0 to 4 proceeds on the first request;
        // repeating the current type is ignored.
        if (activeCamera == (CameraType)index)
        {
            Debug.Log("Camera already exists");
            return;
        }
        // The index must be within iglooCameras, or the array access throws before activeCamera
        // changes.
        CreateCamera(iglooCameras[index]);
        activeCamera = (CameraType)index;

        // Changes made after Start always send a reset, while the start-up one sends it only with
        // -iglooSpoutReset.
        if (isSetup)
            oscOut.Send("/spout/reset", 1);
        else if (isSendSpoutResetOnStart)
            oscOut.Send("/spout/reset", 1);
    }

    void CreateCamera(float index)
    {
        if (index < 0)
            return;

        CreateCamera((int)index);
    }

    void CreateCamera(GameObject camera)
    {
        // Removing the old rig first sends its /sourceClosed before the new one is created.
        DestroyCamera();
        GameObject newCam = Instantiate(camera, Vector3.zero, Quaternion.identity) as GameObject;

        // Follow target in priority order: the Camera under a first-person controller, else
        // followTransform. With neither, following is switched off.
        if (FindObjectOfType<IglooFirstPersonController>())
        {
            GameObject _fps = FindObjectOfType<IglooFirstPersonController>().gameObject;
            Transform headTransform = _fps.GetComponentInChildren<Camera>().transform;
            if (newCam.GetComponent<FollowObjectTransform>())
                newCam.GetComponent<FollowObjectTransform>().objectTransform = headTransform;
        }

        else if (followTransform)
        {
            if (newCam.GetComponent<FollowObjectTransform>())
                newCam.GetComponent<FollowObjectTransform>().objectTransform = followTransform;
        }
        else if (newCam.GetComponent<FollowObjectTransform>())
            newCam.GetComponent<FollowObjectTransform>().enabled = false;

        SendCameraData(1);
    }

    void SendCameraData(int opened)
    {
        // Reports whichever IglooCamera FindObjectOfType returns; with only one rig in the scene,
        // that is the active one.
        IglooCamera cam = (IglooCamera)FindObjectOfType(typeof(IglooCamera));
        if (!cam)
        {
            Debug.Log("No Active camera");
            return;
        }

        // Unwrap cameras are tested first and report singleCanvas. Spout cameras, including the 3D
        // and cube subclasses that derive from IglooSpoutCamera, report multiCanvas.
        string type = string.Empty;
        string _name = cam.cameraName;
        if (cam is IglooUnwrapCamera)
            type = "singleCanvas";
        else if (cam is IglooSpoutCamera || cam is IglooSpoutCamera3D || cam is IglooCubeCameraBasic)
            type = "multiCanvas";

        if (opened == 1)
            oscOut.Send("/sourceCreated", _name, type);
        else if (opened == 0)
            oscOut.Send("/sourceClosed", _name, type);
    }

    bool DoesSpoutSenderExist()
    {
        return false;
    }

    public void DestroyCamera()
    {
        IglooCamera camera = (IglooCamera)FindObjectOfType(typeof(IglooCamera));
        if (camera)
        {
            SendCameraData(0);
            Debug.Log("IglooCamera object found: " + camera.name + "about to destroy");

            // DestroyImmediate, not Destroy, removes the old camera before the new one is
            // instantiated, so SendCameraData cannot find it again in the same frame.
            DestroyImmediate(camera.gameObject);
        }
        else
            Debug.Log("No IglooCamera exists in scene already");        
    }

    void OnDisable()
    {
        // Announces the source as closed and drops the camera-type mapping.
        SendCameraData(0);
        oscIn.UnmapAll("/gameEngine/setCameraType");
    }
}
