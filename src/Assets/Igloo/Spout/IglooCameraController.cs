/*
 * Bridges OSC messages and saved settings to whichever IglooCamera is in the scene, looking it up
 * afresh on each access. Start maps incoming OSC addresses to handlers for field of view, stereo
 * separation, lens shift, 3D on/off, inversion, tilting, far clip and sleep. The stereo handlers
 * act only when that camera is an IglooSpoutCamera3D. Every sendMessageInterval seconds, Update
 * reports the 3D, inversion and sleep states back out. OnEnable and OnDisable pair the save/load
 * subscriptions, and OnDisable also drops the OSC mappings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using OscSimpl;

public class IglooCameraController : MonoBehaviour
{
	/// <summary>
	/// FindObjectOfType runs on every use, so a camera replaced at runtime is picked up, with a
	/// scene search per access.
	/// </summary>
	private IglooCamera iglooCamera { get { return FindObjectOfType<IglooCamera>(); } }
	private OscIn oscIn;
	private OscOut oscOut;

	public float sendMessageInterval = 3f;
	private float sendMessageTimer;

	[Range(0.1f, 2000f)]
	public float maxClipDistance = 1500f; 
	private Camera mainCamera;

	static IglooCameraController instance;

	/// <summary>
	/// Searches the scene only while no instance is cached.
	/// </summary>
	public static IglooCameraController Instance
	{ 
		get 
		{ 
			if (instance == null) 
				instance = FindObjectOfType<IglooCameraController>();
			return instance;
		}
	}

	void OnEnable()
	{
		IglooSaveController.OnLoad += LoadSettings;
		IglooSaveController.OnSave += SaveSettings;
	}

	// Use this for initialization
	void Awake ()
	{
		mainCamera = Camera.main;
	}

	void Start()
	{
		// oscOut is IglooOSC's warper output and is used only by the periodic send methods.
		oscIn = IglooOSC.Instance.oscIn;
		oscOut = IglooOSC.Instance.oscOutWarper;

		// Each Map ties an address to a handler that takes the whole message. The far-clip address
		// uses MapFloat, so its handler takes the float argument directly.
		oscIn.Map("/gameEngine/camera/standardFOV", setFOVStandardOSC);
		oscIn.Map("/gameEngine/camera/wideFOV", setFOVWideOSC);
		oscIn.Map("/gameEngine/camera/superWideFOV", setFOVSuperWideOSC);
		oscIn.Map("/gameEngine/3D/separation", set3dSeparationOSC);
		oscIn.Map("/gameEngine/3D/lensShift", set3dLensShiftOSC);
		oscIn.Map("/gameEngine/3D/enabled", set3dEnabledOSC);
		oscIn.Map("/gameEngine/3D/invert", set3dInvertOSC);
		
		oscIn.Map("/gameEngine/cameraTilting", setTiltOSC);
		oscIn.MapFloat("/gameEngine/camera/farClipDistance", setFarClipDistanceOSC);
		oscIn.Map("/unity/sleep", setSleepOSC);
		
		StartCoroutine(ReadCommandLineArgsAfterTime(3f));
	}
	
	//This coroutine exists so that we can read command line arguments after a few seconds
	//The command code is read before the applicaiton launches so we must read these later
	private IEnumerator ReadCommandLineArgsAfterTime(float time)
	{
		Debug.Log("Read Command Line start", gameObject);
		// After the wait, 3D is enabled only if -igloo3DEnabled is on the command line; without
		// it, a 3D camera is switched off.
		yield return new WaitForSeconds(time);
		bool enable3D = ReadCommandLineArgs.ArgumentExists("-igloo3DEnabled");
		
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			spoutCamera3D.set3dEnabled(enable3D);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		sendMessageTimer += Time.deltaTime;
		
		// The timer resets to 0 rather than subtracting the interval, so any overshoot past the
		// interval is dropped.
		if (sendMessageTimer >= sendMessageInterval)
		{
			send3DInvertState();
			send3DState();
			sendSleepState();
			
			sendMessageTimer = 0f;
		}
	}
	
	void LoadSettings()
	{
		Debug.Log("IglooCameraController - Gettings Settings");
		IglooData iglooSaveData = IglooSaveController.Instance.iglooSaveData;
		// Separation and lens shift are the 0-1 values that CameraControl3D scales by its maxima.
		set3dSeparation(iglooSaveData.cameraSeparation3D);
		set3dLensShift(iglooSaveData.cameraLensShift3D);
		
		setFOV(iglooSaveData.cameraFOV);
	}
	
	void SaveSettings()
	{
		if (iglooCamera)
		{
			IglooSaveController.Instance.iglooSaveData.cameraFOV = iglooCamera.iglooFieldOfView;
			
			if(iglooCamera is IglooSpoutCamera3D)
			{
				IglooSpoutCamera3D spoutCam = (IglooSpoutCamera3D)iglooCamera;
				// Stores eyeSpacing and lensShift as raw 0-1 values, matching what LoadSettings
				// passes back.
				IglooSaveController.Instance.iglooSaveData.cameraSeparation3D = spoutCam.CameraControl3D.eyeSpacing;
				IglooSaveController.Instance.iglooSaveData.cameraLensShift3D = spoutCam.CameraControl3D.lensShift;
			}
		}
		else
		{
			Debug.LogError("IglooCameraController - SaveSettings - iglooCamera null");
		}
	}

	public void setFOV(IglooCamera.IglooFieldOfView fov)
	{
		if(iglooCamera != null)
		{
			iglooCamera.fieldOfViewSet(fov);
			Debug.Log("IglooCameraControl - Igloo Camera FOV set to: "+fov);
		}
	}
	void setFOVStandardOSC(OscMessage message){
		// Only an argument equal to 1 selects the mode; 0 or any other value is ignored.
		if(((float)message.args[0]) == 1){
			Debug.Log(message);
			setFOV(IglooCamera.IglooFieldOfView.Standard);
		}
	}
	void setFOVWideOSC(OscMessage message){
		if(((float)message.args[0]) == 1){
			Debug.Log(message);
			setFOV(IglooCamera.IglooFieldOfView.Wide);
		}
	}
	void setFOVSuperWideOSC(OscMessage message){
		if(((float)message.args[0]) == 1){
			Debug.Log(message);
			setFOV(IglooCamera.IglooFieldOfView.SuperWide);
		}
	}

	void setSleepOSC(OscMessage message){
		Debug.Log(message);
		
		if(iglooCamera != null)
		{
			// 1 puts the app to sleep: rig cameras and the main camera stop rendering, and
			// timeScale 0 stops scaled time. 0 reverses both, and any other value does nothing.
			if(((int)message.args[0]) == 1){
				iglooCamera.IsSleep = true;
				
				if(mainCamera != null)
				{
					mainCamera.enabled = false;
				}
				
				Time.timeScale = 0f;
			}else if(((int)message.args[0]) == 0){
				iglooCamera.IsSleep = false;
				
				if(mainCamera != null)
				{
					mainCamera.enabled = true;
				}				
				
				Time.timeScale = 1f;
			}
		}
	}
	
	/// <summary>
	/// 3D Stereo Methods
	/// </summary>
	
	void toggle3dState()
	{
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			// Flips 3D based on the current is3dEnabled flag of the camera's CameraControl3D.
			spoutCamera3D.set3dEnabled(!spoutCamera3D.CameraControl3D.is3dEnabled);
		}
	}
	
	void set3dEnabledOSC(OscMessage _message)
	{
		Debug.Log(_message);
		// Any value other than exactly 1 turns 3D off.
		bool state = (float)_message.args[0]==1? true:false;
		
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			spoutCamera3D.set3dEnabled(state);
		}
	}
	
	public void set3DEnabled(bool state){
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			spoutCamera3D.set3dEnabled(state);
		}
	}
	
	void set3dSeparationOSC(OscMessage _message) // 0 to 1 
	{
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			spoutCamera3D.set3dSeparation((float)_message.args[0]);
		}else{
			// Unlike the other stereo handlers, this one reports a non-3D camera as an error.
			Debug.LogError("igloo camera is not of type iglooSpoutCamera3D");
		}
	}
	
	//used by the VR Gui
	public void set3dSeparation(float f)
	{
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			spoutCamera3D.set3dSeparation(f);
		}
	}

	void set3dLensShiftOSC(OscMessage message)
	{
		
		Debug.Log(message);
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			spoutCamera3D.set3dLensShift((float)message.args[0]);
		}
	}
	
	//used by the VR Gui
	public void set3dLensShift(float f)
	{
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			spoutCamera3D.set3dLensShift(f);
		}
	}
	
	void set3dInvertOSC(OscMessage message)
	{
		// Only argument 1 triggers set3dInvert; other values are ignored.
		if((float)message.args[0] == 1)
		{
			if(iglooCamera is IglooSpoutCamera3D)
			{
				IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
				spoutCamera3D.set3dInvert();
			}
		}
	}
	
	public void set3dInvert()
	{
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			spoutCamera3D.set3dInvert();
		}
	}


	/// <summary>
	/// OSC Igloo handling below
	/// </summary>

	void setTiltOSC(OscMessage message){
		Debug.Log(message);
		bool _state = (float)message.args[0]==1? true:false;
		setTilt(_state);
	}
	
	public void setTilt(bool state)
	{
		iglooCamera.setTilt(state);
	}

	public void setFarClipDistanceOSC(float value)
	{
		// The incoming value is a 0-1 fraction of maxClipDistance, so 0.5 with the default 1500
		// sets the far clip to 750.
		value *= maxClipDistance;
		iglooCamera.farClipDistance(value);
	}
	
	public void setFarClipDistance(float value)
	{
		iglooCamera.farClipDistance(value);
	}
	
	void send3DState()
	{
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			// Reported as 1 or 0 so the receiver gets an int.
			int state = spoutCamera3D.CameraControl3D.is3dEnabled? 1:0;
			string address = "/3D/GE3DEnabled";
			oscOut.Send(address, state);
		}
	}
	void send3DInvertState()
	{
		if(iglooCamera is IglooSpoutCamera3D)
		{
			IglooSpoutCamera3D spoutCamera3D = (IglooSpoutCamera3D)iglooCamera;
			int state = spoutCamera3D.CameraControl3D.isInverted? 1:0;
			string address = "/3D/inverted";
			oscOut.Send(address, state);
		}
	}
	
	void sendSleepState()
	{
		// Sent whatever the camera type, unlike the 3D states above.
		int state = iglooCamera.IsSleep ? 1 : 0;
		string  address = "/unity/sleep";
		oscOut.Send(address, state);
	}
	
	void OnDisable(){
		IglooSaveController.OnLoad -= LoadSettings;
		IglooSaveController.OnSave -= SaveSettings;
		
		// Each address mapped in Start is unmapped here.
		oscIn.UnmapAll("/gameEngine/camera/standardFOV");
		oscIn.UnmapAll("/gameEngine/camera/wideFOV");
		oscIn.UnmapAll("/gameEngine/camera/superWideFOV");
		oscIn.UnmapAll("/gameEngine/3D/separation");
		oscIn.UnmapAll("/gameEngine/3D/lensShift");
		oscIn.UnmapAll("/gameEngine/3D/enabled");
		oscIn.UnmapAll("/gameEngine/3D/invert");
		oscIn.UnmapAll("/gameEngine/cameraTilting");
		oscIn.UnmapAll("/gameEngine/camera/farClipDistance");
		
		oscIn.UnmapAll("/unity/sleep");
	}
}
