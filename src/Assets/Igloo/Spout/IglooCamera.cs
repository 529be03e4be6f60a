/*
 * Builds a ring of cameras under this object, one per slice of a full turn, then applies shared
 * camera settings to all of them. It can also tilt the rig to follow a first-person camera's
 * pitch. Awake may replace cameraName from the command line before Start creates the cameras, so
 * the names pick it up. Start keeps the object across scene loads, creates the cameras either from
 * cameraPrefab or from scratch, then pushes the inspector settings onto them. The empty virtual
 * hooks addTextureServer, renderTextureSizeSet and OnDestroy, plus the virtual setters, let
 * derived camera types add output and change per-camera behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class IglooCamera : MonoBehaviour {
	public enum IglooFieldOfView{
		Standard, Wide, SuperWide
	}
	
	[Header("Igloo Settings")]
	public int numberOfCameras = 5;
	public string cameraName = "UnityCam";
	public int renderWidth = 8000;
	/// <summary>
	/// Set by fieldOfViewSet from the camera count and FOV mode, then passed on to
	/// renderTextureSizeSet.
	/// </summary>
	protected int renderHeight;
	[Space(10f)]
	public GameObject player;
	public GameObject firstPersonCamera;
	[Space(10f)]
	public GameObject cameraPrefab;
	public bool useCameraPrefab;
	
	[Space(10f)]
	[HideInInspector]
	bool useTilting;
	[HideInInspector]
	public bool useSmoothTilting;
	[HideInInspector]
	public float smoothTime = 5f;
	
	[Header("Camera Settings")]
	public IglooFieldOfView iglooFieldOfView;
	public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
	public Vector2 clippingPlanes = new Vector2(0.3f, 100f);
	public LayerMask cullingMask;
	public float rotationOffset = -144f;
	public Color backgroundColour = Color.black;
	
	
	protected bool isSleep;
	/// <summary>
	/// Every camera made by createCameras. All the setters below walk this list and read each
	/// entry's Camera component.
	/// </summary>
	protected List<GameObject> cameras = new List<GameObject>();

	/// <summary>
	/// Last valid tilt axis and angle, reused by tiltCamera when the view points straight up or
	/// down.
	/// </summary>
	protected Vector3 _prevAxis;
	protected float _prevAngle;
	
	public bool IsSleep
	{
		get
		{
			return isSleep;
		}
		set
		{
			isSleep = value;
			setSleep(isSleep);
		}
	} 
	void Awake () {
		string sender = ReadCommandLineArgs.GetValueFollowingArgument("-iglooSenderName");
		if (!string.IsNullOrEmpty(sender))
		{
			cameraName = sender;
		}
	}

	// Use this for initialization
	public virtual void Start () {
		DontDestroyOnLoad(this);
		
		if (firstPersonCamera == null)
		{
			firstPersonCamera = Camera.main != null ? Camera.main.gameObject : null;
			if(firstPersonCamera == null)
			{
				Debug.Log("IglooCamera - FirstPersonCamera - tilting funtion not available");
			}
		}
		
		createCameras(cameraPrefab);
		setInitValues();
	}
	
	protected void setInitValues()
	{
		// With a prefab only the field of view is applied, so the prefab's own clipping,
		// background, clear flags and culling mask stay as they are.
		if(useCameraPrefab && cameraPrefab != null){
			fieldOfViewSet(iglooFieldOfView);
		}else{
			fieldOfViewSet(iglooFieldOfView);
			clippingPlanesSet(clippingPlanes);
			backgroundColourSet(backgroundColour);
			cameraClearFlagsSet(clearFlags);
			setCullingMask(cullingMask);
		}
	}
	
	public virtual void createCameras(GameObject cameraPrefab)
	{
		for (int i = 0; i < numberOfCameras; i++)
		{
			// If useCameraPrefab is set but cameraPrefab is null, neither branch runs and no
			// camera is made for this index; only the log below is written.
			if(useCameraPrefab && cameraPrefab != null){
				GameObject tempCam = (GameObject)Instantiate(cameraPrefab, Vector3.zero, transform.rotation);
				addTextureServer(tempCam);
				if(cameraPrefab.GetComponent<IglooFisheye>() == null)
				{
					Debug.Log("Camera Prefab does not have FishEye Component, adding one now");
					IglooFisheye fishEye = tempCam.AddComponent<IglooFisheye>();
					fishEye.fishEyeShader = Shader.Find("IglooFisheyeShader");
				}
				
				//Remove Audio Listener component
				if((bool)tempCam.GetComponent<AudioListener>())
				{
					Destroy(tempCam.GetComponent<AudioListener>());
					Debug.Log("IglooSpoutCamera - removing audio listener from camera prefab");
				}
				
				applyTransformSettings(tempCam, i);
				cameras.Add(tempCam);
			}
			
			if(!useCameraPrefab){
				GameObject cameraObject = new GameObject();
				cameraObject.AddComponent<Camera>();
				addTextureServer(cameraObject);
				
				//Add FishEye Component
				IglooFisheye fishEye = cameraObject.AddComponent<IglooFisheye>();
				fishEye.fishEyeShader = Shader.Find("IglooFisheyeShader");
				
				//Set Transform
				applyTransformSettings(cameraObject, i);
				
				//Toggle to ensure camera is active in all builds
				cameraObject.SetActive(false);
				cameraObject.SetActive(true);
				cameras.Add(cameraObject);
			}
			
			if(useCameraPrefab && cameraPrefab == null)
			{
				Debug.Log("Igloo Camera Controller: You need to attach a Camera to the Camera Prefab");
			}
		}
	}
	public virtual void addTextureServer(GameObject cameraObject)
	{
		
	}
	
	protected void applyTransformSettings(GameObject cameraObject, int i)
	{
		//Set GameObject Heirarchy
		cameraObject.transform.parent = this.gameObject.transform;
		cameraObject.transform.localPosition = new Vector3(0f, 0f, 0f);
		cameraObject.transform.localScale = new Vector3(0f, 0f, 0f);
		// Names count from 1, so with cameraName UnityCam the first camera is UnityCam1.
		cameraObject.name = cameraName+(i+1).ToString();
				
		cameraObject.transform.localRotation = Quaternion.Euler(0f, cameraRotY(i), 0f);
	}
	
	protected float cameraRotY(int currentCam)
	{
		// 360/numberOfCameras is integer division. With 5 cameras and offset -144, the cameras
		// face -144, -72, 0, 72 and 144 degrees.
		float rotationVar = ((360/numberOfCameras)*currentCam)+rotationOffset;
		return rotationVar;
	}

	//this is for methods that have to be inherited from
	//for example, specialist cameras may wish to have a different behaviour regarding field of view rect etc
	public virtual void fieldOfViewSet(IglooFieldOfView _iglooFieldOfView)
	{
		iglooFieldOfView = _iglooFieldOfView;

		//set lots of settings
		foreach(GameObject cam in cameras)
		{
			//rect = rect of the camera on the screen
			Rect camRect = new Rect(0f, 0f, 1f, 1f);
			// Counts other than 5 or 6 leave fov at 0 and xy at (0,0), and renderHeight keeps its
			// last value.
			float fov = 0f;
			Vector2 xySettings = new Vector2(0f, 0f);
				
			//Standard FOV
			if(iglooFieldOfView == IglooFieldOfView.Standard){
				//5 Cameras
				if(numberOfCameras == 5){
					fov = 44.46f;
					xySettings = new Vector2(0.25f, 0f);
					renderHeight = 900;
				}else if(numberOfCameras == 6)
				{
					fov = 50f;
					xySettings = new Vector2(0.31f, 0f);
					renderHeight = 1290;
				}
				
			//Wide FOV
			}else if(iglooFieldOfView == IglooFieldOfView.Wide){
				if(numberOfCameras == 5)
				{
					fov = 60f;
					xySettings = new Vector2(0.45f, 0f);
					renderHeight = 1270;
				}else if(numberOfCameras == 6)
				{
					fov = 50f;
					xySettings = new Vector2(0.31f, 0f);
					renderHeight = 1290;
				}
			}else if(iglooFieldOfView == IglooFieldOfView.SuperWide){
				if(numberOfCameras == 5)
				{
					fov = 80f;
					xySettings = new Vector2(0.6f, 0f);
					renderHeight = 1850;
				}else if(numberOfCameras == 6)
				{
					fov = 50f;
					xySettings = new Vector2(0.31f, 0f);
					renderHeight = 1290;
				}
			}
			
			cam.GetComponent<Camera>().rect = camRect; 
			cam.GetComponent<Camera>().fieldOfView = fov;
			if(cam.GetComponent<IglooFisheye>() != null)
			{
				cam.GetComponent<IglooFisheye>().setXY(xySettings);
			}
			// Called once per camera with the same size; it does something only in a derived type.
			renderTextureSizeSet(renderWidth, renderHeight);
		}
	}
	
	public void clippingPlanesSet(Vector2 _clippingPlanes)
	{
		foreach(GameObject cam in cameras){
			cam.GetComponent<Camera>().nearClipPlane = _clippingPlanes.x;
			cam.GetComponent<Camera>().farClipPlane = _clippingPlanes.y;
		}
	}
	
	public void backgroundColourSet(Color _background)
	{
		foreach(GameObject cam in cameras){
			cam.GetComponent<Camera>().backgroundColor = _background;
		}
	}
	
	public void cameraClearFlagsSet(CameraClearFlags clearFlagType)
	{
		foreach(GameObject cam in cameras){
			cam.GetComponent<Camera>().clearFlags = clearFlagType;
		}
	}
	
	
	public virtual void renderTextureSizeSet(int _width, int _height)
	{
		
	}
	
	/// <summary>
	/// Sleeping turns off rendering on every camera in the list; waking turns it back on.
	/// </summary>
	public virtual void setSleep(bool state)
	{
		foreach(GameObject cam in cameras){
			cam.GetComponent<Camera>().enabled = !state;
		}
	}
	
	public virtual void setCullingMask(LayerMask _cullingMask)
	{
		foreach(GameObject cam in cameras){
			cam.GetComponent<Camera>().cullingMask = _cullingMask;
		}
	}
	
	public virtual void setTilt(bool _state)
	{
		useTilting = _state;
	}
	
	public virtual void farClipDistance(float _value)
	{
		foreach(GameObject cam in cameras){
			cam.GetComponent<Camera>().farClipPlane = _value;
		}
	}
	// Update is called once per frame
	public virtual void Update () {
	
		// With tilting on but no first-person camera, the rig keeps its current rotation. With
		// tilting off, it is forced level every frame.
		if(useTilting && firstPersonCamera != null)
		{
			tiltCamera();
		}else if(!useTilting){
			transform.eulerAngles = new Vector3(0f, 0f, 0f);
		}
	}
	
	void tiltCamera()
	{
		var forward = firstPersonCamera.transform.forward;
		var lookingFlat = new Vector3(forward.x, 0, forward.z).normalized;
		var magnitude = lookingFlat.magnitude;
		Vector3 axis;
 		
		float angle;
		
		// normalized returns a zero vector when forward has no horizontal part, that is, when
		// looking straight up or down, so the previous tilt is kept.
		if( magnitude < Mathf.Epsilon )
		{
			angle = _prevAngle;
			axis = _prevAxis;
		}
		else
		{
			// Angle between forward and its flattened copy. Looking 30 degrees down, the dot
			// product is cos 30 = 0.866, Asin gives 60, so angle is 30; looking level gives 0. The
			// axis is horizontal and perpendicular to the heading, so the rig pitches with the
			// view.
			angle = 90f - Mathf.Asin( Vector3.Dot( forward, lookingFlat ) ) * Mathf.Rad2Deg;
			axis = -Vector3.Cross( forward, lookingFlat ).normalized;
			
			_prevAngle = angle;
			_prevAxis = axis;
		}
 
		transform.rotation = Quaternion.AngleAxis( angle, axis );
	}
	
	
	/// <summary>
	/// Coroutine that eases a tilt of the given degrees back toward zero, covering about 3 *
	/// deltaTime of the remaining distance each frame. Each frame it splits the tilt between the x
	/// and z Euler angles using the player's yaw plus 90 degrees.
	/// </summary>
	public IEnumerator returnToFlat(float tilt, bool clockWise)
	{
	    if(clockWise)
	    {
	    	float initTilt = tilt;
	    	Debug.Log(initTilt);
		    // Stops once the tilt is within 0.1 degree of zero.
		    while(initTilt > 0.1f || initTilt < -0.1f)
		    {
		    	//Lerp
		    	initTilt = Mathf.Lerp(initTilt, 0f, 3f * Time.deltaTime);

		    	float heading = player.transform.eulerAngles.y * Mathf.Deg2Rad + Mathf.PI / 2;
				var targetRotation = new Vector3(Mathf.Sin(heading)*initTilt, 0.0f, Mathf.Cos(heading)*initTilt);	
				transform.eulerAngles = targetRotation;
		    	yield return null;
		    }
	    }else if(!clockWise)
	    {
	    	// Counter-clockwise works in the 350-360 range. A tilt of -10 starts at 350 and eases
	    	// toward 360, and 360 is subtracted again before the value is applied.
	    	float initTilt = 360f+tilt;
	    	Debug.Log(initTilt);
		    while(initTilt < 359.9f)
		    {
		    	//Lerp
		    	initTilt = Mathf.Lerp(initTilt, 360f, 3f * Time.deltaTime);	

		    	float heading = player.transform.eulerAngles.y * Mathf.Deg2Rad + Mathf.PI / 2;
				var targetRotation = new Vector3(Mathf.Sin(heading)*(initTilt-360f), 0.0f, Mathf.Cos(heading)*(initTilt-360f));	
				transform.eulerAngles = targetRotation;
		    	yield return null;
		    }
	    }    
	}
	
	public virtual void OnDestroy()
	{
		
	}
}
