/*
 * Spout-output camera that gives a camera a SpoutSender when it lacks one and sizes each sender as
 * an equal slice of the total render width. A static property returns an instance found in the
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class IglooSpoutCamera : IglooCamera
{
    static IglooSpoutCamera instance;
    public override void Start()
    {
        base.Start();
    }
    public override void Update()
    {
        base.Update();
    }
    /// <summary>
    /// Looks the instance up with FindObjectOfType on first use and caches it; it stays null while
    /// none exists.
    /// </summary>
    public static IglooSpoutCamera Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<IglooSpoutCamera>();
            }
            return instance;
        }
    }

    public override void addTextureServer(GameObject cameraObject)
    {
        if (cameraObject.GetComponent<Spout.SpoutSender>() == null)
        {
            Debug.Log("Camera does not have Spout Component, adding one now");
            cameraObject.AddComponent<Spout.SpoutSender>();
        }
    }

    public override void renderTextureSizeSet(int _width, int _height)
    {
        base.renderTextureSizeSet(_width, _height);
        foreach (GameObject _camera in cameras)
        {
            // Each sender gets an equal slice of the width: 7680 across 4 cameras gives 1920 by
            // _height. This is integer division, so numberOfCameras must be non-zero and any
            // remainder is dropped.
            _camera.GetComponent<Spout.SpoutSender>().InitailiseTexture(_width / numberOfCameras, _height);
        }
    }

    public override void fieldOfViewSet(IglooFieldOfView _iglooFieldOfView)
    {
        base.fieldOfViewSet(_iglooFieldOfView);
    }

    public override void OnDestroy()
    {
    }

}
