/*
 * Tests drive the Igloo camera rigs, the camera controller and the input readers through OSC on
 * the loopback interface. Warper opens an OscIn on a free port and collects every message sent to
 * the warper's addresses into one list. Room starts the IglooOSC link aimed at that port and
 * returns an OscOut aimed at the link's own listen port. Tests send commands through that sender,
 * then poll with Scene.Until until rigs, cameras and the collected messages change. Tests that set
 * ReadCommandLineArgs.Args restore the process's real arguments in a finally block, so later tests
 * read the real command line.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The Igloo room's rigs and input, with the room's warper and motion apps played by OSC on this machine.
public class IglooTests
{
    // The warper: what it hears, by address.
    static List<OscMessage> Warper(out int port)
    {
        // Filled by the OscIn handlers as messages arrive; tests search it by address and clear it
        // to wait for fresh reports.
        List<OscMessage> heard = new List<OscMessage>();
        OscIn warper = new GameObject("Warper").AddComponent<OscIn>();
        port = Scene.FreePort();
        // The port comes from Scene.FreePort, and the test stops here if the OscIn cannot bind it.
        Assert.True(warper.Open(port));
        // Seven addresses are mapped, and all of them append to the same list, so a check must
        // filter by address as well as by arguments.
        foreach (string address in new[] { "/sourceCreated", "/sourceClosed", "/spout/reset", "/unity/sleep", "/3D/GE3DEnabled", "/3D/inverted", "/ximu/calibrate" })
            warper.Map(address, heard.Add);
        return heard;
    }

    // The room's link (IglooOSC, as the scene holds it) and an OSC sender aimed at it.
    static OscOut Room(int warperPort)
    {
        GameObject g = new GameObject("IglooOSC");
        // Unity runs the Awake and OnEnable of components on an inactive object only when it is
        // activated, so IglooOSC starts after both ports have been set below.
        g.SetActive(false);
        IglooOSC osc = g.AddComponent<IglooOSC>();
        osc.listenPort = Scene.FreePort();
        osc.warperPort = warperPort;
        g.SetActive(true);
        OscOut send = new GameObject("Room").AddComponent<OscOut>();
        send.Open(osc.listenPort, "127.0.0.1");
        return send;
    }

    // A rig as a prefab: a template under an inactive holder, so that only its copies run.
    static GameObject Prefab<T>(int cameras = 5) where T : IglooCamera
    {
        GameObject holder = new GameObject("Prefabs");
        // Components under an inactive holder get no Awake or Start, so the template's rig code
        // stays idle.
        holder.SetActive(false);
        GameObject rig = new GameObject(typeof(T).Name);
        rig.transform.SetParent(holder.transform);
        // numberOfCameras defaults to 5; the stereo tests pass 6.
        rig.AddComponent<T>().numberOfCameras = cameras;
        rig.AddComponent<FollowObjectTransform>();
        // Only unwrap rigs get the two SpoutSenderShaderPass components, as their left and right
        // senders.
        if (rig.GetComponent<T>() is IglooUnwrapCamera unwrap)
        {
            unwrap.spoutSenderLeft = rig.AddComponent<Igloo.SpoutSenderShaderPass>();
            unwrap.spoutSenderRight = rig.AddComponent<Igloo.SpoutSenderShaderPass>();
        }
        return rig;
    }

    /// <summary>
    /// The MainCamera tag lets Camera.main find this camera; the creator's rigs and the player code
    /// look for it.
    /// </summary>
    static GameObject Head()
    {
        GameObject head = Scene.New("Head");
        head.AddComponent<Camera>();
        head.tag = "MainCamera";
        return head;
    }

    [Fact]
    public void TheRoomChoosesTheRigThatFollowsThePlayer()
    {
        // The first argument is the program name, and -iglooSenderName gives the sender name that
        // the rig's cameras and the warper messages carry.
        ReadCommandLineArgs.Args = new[] { "ArdiClient", "-iglooSenderName", "AtriumWall" };
        try { RigFollowsThePlayer(); }
        finally { ReadCommandLineArgs.Args = System.Environment.GetCommandLineArgs(); }
    }

    static void RigFollowsThePlayer()
    {
        GameObject head = Head();
        List<OscMessage> warper = Warper(out int port);
        OscOut room = Room(port);
        IglooCameraCreator creator = new GameObject("Creator").AddComponent<IglooCameraCreator>();
        // Order matters: the spout rig at index 0 appears first, and camera type 2 sent later
        // brings up the unwrap rig at index 2.
        creator.iglooCameras = new[] { Prefab<IglooSpoutCamera>(), Prefab<IglooCubeCameraBasic>(), Prefab<IglooUnwrapCamera>() };
        // Set on the template, so the unwrap rig that is later created has five walls, checked
        // below as five stereo pairs.
        creator.iglooCameras[2].GetComponent<IglooUnwrapCamera>().numWalls = 5;
        creator.followTransform = head.transform;
        head.transform.position = new Vector3(1, 2, 3);
        // Two frames let the creator spawn the first rig and place it at the followed head.
        Scene.Frames(2);

        IglooSpoutCamera rig = Object.FindObjectOfType<IglooSpoutCamera>();
        Assert.Equal(new Vector3(1, 2, 3), rig.transform.position);
        // Camera names are the sender name followed by 1 to 5, in child order.
        Assert.Equal(new[] { "AtriumWall1", "AtriumWall2", "AtriumWall3", "AtriumWall4", "AtriumWall5" }, rig.GetComponentsInChildren<Camera>().Select(c => c.name));
        // Yaws are 72 degrees apart, for five cameras over 360. Rounding and then taking % 360
        // turns 360 into 0: 216, 288, 360 → 0, 72, 144.
        Assert.Equal(new[] { 216f, 288f, 0f, 72f, 144f }, rig.GetComponentsInChildren<Camera>().Select(c => Mathf.Round(c.transform.localEulerAngles.y) % 360f));
        // The first source is announced as the sender name with "multiCanvas".
        Assert.True(Scene.Until(() => warper.Any(m => m.address == "/sourceCreated" && m.args.SequenceEqual(new object[] { "AtriumWall", "multiCanvas" }))));

        // The type is sent as a float; 2f picks the unwrap rig.
        room.Send("/gameEngine/setCameraType", 2f);
        // !rig uses Unity's bool operator, which is false once the object has been destroyed, so
        // this waits for the swap to remove the spout rig.
        Assert.True(Scene.Until(() => Object.FindObjectOfType<IglooUnwrapCamera>() != null && !rig));
        // Five walls, each with both eyes.
        IglooUnwrapCamera unwrap = Object.FindObjectOfType<IglooUnwrapCamera>();
        // CameraControl3D and its pairs appear some frames after the rig does, so the test polls
        // rather than reading them at once.
        Assert.True(Scene.Until(() => unwrap.CameraControl3D != null && unwrap.CameraControl3D.cameras3D.Count == 5));
        Assert.All(unwrap.CameraControl3D.cameras3D, w => Assert.True(w.leftEye && w.rightEye));
        // A swap tells the warper the old source closed, resets spout and announces a new source
        // whose second argument is "singleCanvas".
        Assert.True(Scene.Until(() => warper.Any(m => m.address == "/sourceClosed") && warper.Any(m => m.address == "/spout/reset")
            && warper.Any(m => m.address == "/sourceCreated" && (string)m.args[1] == "singleCanvas")));
        // Cleared so that the next wait can only pass on the reply to getSourceInfo.
        warper.Clear();
        room.Send("/gameEngine/getSourceInfo", 1);
        Assert.True(Scene.Until(() => warper.Any(m => m.address == "/sourceCreated")));
    }

    [Fact]
    public void TheRoomSetsTheCamerasFieldOfViewStereoAndSleep()
    {
        Camera head = Head().GetComponent<Camera>();
        List<OscMessage> warper = Warper(out int port);
        OscOut room = Room(port);
        IglooCameraCreator creator = new GameObject("Creator").AddComponent<IglooCameraCreator>();
        // A single 3D spout rig with six cameras, so it is the one the creator spawns.
        creator.iglooCameras = new[] { Prefab<IglooSpoutCamera3D>(6) };
        IglooCameraController control = new GameObject("Controller").AddComponent<IglooCameraController>();
        // The controller's periodic reports to the warper are spaced 0.2 s apart; the last wait in
        // this test needs a fresh report.
        control.sendMessageInterval = 0.2f;
        Scene.Frames(2);
        IglooSpoutCamera3D rig = Object.FindObjectOfType<IglooSpoutCamera3D>();

        room.Send("/gameEngine/camera/superWideFOV", 1f);
        // superWideFOV sets the rig's field-of-view mode, and every child camera then gets a
        // 50-degree fieldOfView.
        Assert.True(Scene.Until(() => rig.iglooFieldOfView == IglooCamera.IglooFieldOfView.SuperWide));
        Assert.All(rig.GetComponentsInChildren<Camera>(), c => Assert.Equal(50f, c.fieldOfView));
        room.Send("/gameEngine/3D/separation", 0.5f);
        room.Send("/gameEngine/3D/invert", 1f);
        // Separation and inversion are sent as two separate messages and both must land before the
        // wait passes.
        Assert.True(Scene.Until(() => rig.CameraControl3D.eyeSpacing == 0.5f && rig.CameraControl3D.isInverted));
        // The inverted state is also sent on to the warper, as the int 1.
        Assert.True(Scene.Until(() => warper.Any(m => m.address == "/3D/inverted" && (int)m.args[0] == 1)));
        Camera3D pair = rig.CameraControl3D.cameras3D[0];
        // With separation 0.5 and inversion on, the first pair's left eye sits at local x 0.075,
        // compared to four decimal places.
        Assert.Equal(0.075f, pair.leftEye.transform.localPosition.x, 4);

        room.Send("/gameEngine/camera/farClipDistance", 0.5f);
        // The far clip distance arrives as 0.5 and every camera's farClipPlane becomes 750.
        Assert.True(Scene.Until(() => rig.GetComponentsInChildren<Camera>().All(c => c.farClipPlane == 750f)));
        room.Send("/unity/sleep", 1);
        // Sleep sets the rig's IsSleep, stops game time and turns off the head camera.
        Assert.True(Scene.Until(() => rig.IsSleep && Time.timeScale == 0f && !head.enabled));
        room.Send("/unity/sleep", 0);
        // Waking reverses all three: IsSleep false, timeScale 1 and the head camera enabled.
        Assert.True(Scene.Until(() => !rig.IsSleep && Time.timeScale == 1f && head.enabled));
        // After clearing, only a report sent after waking can satisfy the wait, which shows the
        // sleep state keeps being sent as 0.
        warper.Clear();
        Assert.True(Scene.Until(() => warper.Any(m => m.address == "/unity/sleep" && (int)m.args[0] == 0)));
    }

    // The room's settings: saved on quit, loaded at the next start; -igloo3DEnabled turns stereo on after three seconds.
    [Fact]
    public void RoomSettingsOutliveTheRun()
    {
        // Holds the first run's persistentDataPath so that the second run reads the settings from
        // the same place.
        string saved = null;
        // Run 0 changes settings and quits so they are saved; run 1 builds the same scene and
        // checks that they were loaded.
        for (int run = 0; run < 2; run++)
        {
            Head();
            if (saved != null) Application.persistentDataPath = saved;
            saved = Application.persistentDataPath;
            // The warper port is a free port with nothing listening, because this test checks no
            // warper messages.
            Room(Scene.FreePort());
            IglooCameraCreator creator = new GameObject("Creator").AddComponent<IglooCameraCreator>();
            creator.iglooCameras = new[] { Prefab<IglooSpoutCamera3D>(6) };
            IglooCameraController control = new GameObject("Controller").AddComponent<IglooCameraController>();
            IglooInputController input = new GameObject("Input").AddComponent<IglooInputController>();
            input.setInvertPitch(false); // before any player is there
            IglooFirstPersonController player = new GameObject("Player").AddComponent<IglooFirstPersonController>();
            // Parenting the main camera under the player makes the camera the transform that the
            // rig follows, as asserted below.
            Camera.main.transform.SetParent(player.transform);
            new GameObject("Save").AddComponent<IglooSaveController>();
            // Three frames let the rig spawn, pick its follow target and load any saved settings.
            Scene.Frames(3);
            IglooSpoutCamera3D rig = Object.FindObjectOfType<IglooSpoutCamera3D>();
            Assert.Same(Camera.main.transform, rig.GetComponent<FollowObjectTransform>().objectTransform);
            if (run == 0)
            {
                control.setFOV(IglooCamera.IglooFieldOfView.Wide);
                control.set3dSeparation(0.4f);
                input.setInvertPitch(true);
                rig.set3dEnabled(false);
                // Quitting is what saves the settings; Player.Run(0.1f) lets the quit complete
                // before the second run.
                Application.Quit();
                Player.Run(0.1f);
                continue;
            }
            Assert.Equal(IglooCamera.IglooFieldOfView.Wide, rig.iglooFieldOfView);
            Assert.Equal(0.4f, rig.CameraControl3D.eyeSpacing);
            Assert.True(player.m_invertPitch);
            // Stereo is switched off again, so the enabling seen below can only come from the
            // command-line flag.
            rig.set3dEnabled(false);
            Assert.False(rig.CameraControl3D.is3dEnabled);
            ReadCommandLineArgs.Args = new[] { "ArdiClient", "-igloo3DEnabled" };
            // Scene.Until polls, which covers the delay before -igloo3DEnabled takes effect.
            try { Assert.True(Scene.Until(() => rig.CameraControl3D.is3dEnabled)); }
            finally { ReadCommandLineArgs.Args = System.Environment.GetCommandLineArgs(); }
        }
    }

    [Fact]
    public void ThePhoneAndTheImuAreReadForThePlayer()
    {
        Head();
        List<OscMessage> warper = Warper(out int port);
        OscOut room = Room(port);
        IglooInputController input = new GameObject("Input").AddComponent<IglooInputController>();
        IglooInputGyrOSC phone = new GameObject("GyrOSC").AddComponent<IglooInputGyrOSC>();
        IglooInputXIMU imu = new GameObject("XIMU").AddComponent<IglooInputXIMU>();
        IglooFirstPersonController player = new GameObject("Player").AddComponent<IglooFirstPersonController>();
        Scene.Frames(2);

        // Rotation and movement input both switch to the phone, and movement mode switches to
        // flying.
        room.Send("/gameEngine/rotationInput/gyrOSC", 1f);
        room.Send("/gameEngine/movementInput/gyrOSC", 1f);
        room.Send("/gameEngine/movementMode/flying", 1f);
        // The gyro's third value is in radians: -π/2 is -90 degrees, and the heading reads 90, the
        // opposite sign.
        room.Send("/gyrosc/player/gyro", 0f, 0f, -Mathf.PI / 2);
        Assert.True(Scene.Until(() => player.rotationInput == IglooFirstPersonController.ROTATION_INPUT.GYROSC
            && player.movementMode == IglooFirstPersonController.MOVEMENT_MODE.FLYING && phone.Heading == 90f));
        // Button 9 pressed (value 1) sets the phone's movement axis to Vector3.forward.
        room.Send("/gyrosc/player/button", 9, 1);
        Assert.True(Scene.Until(() => phone.MovememtAxis == Vector3.forward));

        room.Send("/gameEngine/rotationInput/XIMU", 1f);
        room.Send("/gameEngine/invertPitch", true);
        // Euler (10, 0, 90) gives pitch 10 from the first value and heading -90 from the third,
        // again with the sign flipped.
        room.Send("/ximu/euler", 10f, 0f, 90f);
        Assert.True(Scene.Until(() => player.m_invertPitch && player.rotationInput == IglooFirstPersonController.ROTATION_INPUT.XIMU
            && imu.Heading == -90f && imu.Pitch == 10f));
        // The right-thumbstick button is held down for exactly one frame, and that press makes the
        // input controller ask the warper to calibrate the IMU.
        Input.buttonsDown.Add("Igloo_XboxRightThumbstick");
        Scene.Frames(1);
        Input.buttonsDown.Clear();
        Assert.True(Scene.Until(() => warper.Any(m => m.address == "/ximu/calibrate")));

        // Keyboard input must be on before U is pressed; one frame of U switches rotation input
        // back to STANDARD.
        input.useKeyboardInput = true;
        Input.down.Add(KeyCode.U);
        Scene.Frames(1);
        Input.down.Clear();
        Assert.Equal(IglooFirstPersonController.ROTATION_INPUT.STANDARD, player.rotationInput);
    }

    [Fact]
    public void TheCreatorTakesTheCameraTypeFromTheCommandLine()
    {
        Head();
        List<OscMessage> warper = Warper(out int port);
        Room(port);
        // Cube picks the cube rig by type name rather than by index, -setVsync0 turns vsync off,
        // and -iglooSpoutReset makes the link send a spout reset.
        ReadCommandLineArgs.Args = new[] { "ArdiClient", "-iglooCameraType", "Cube", "-setVsync0", "-iglooSpoutReset" };
        try
        {
            IglooCameraCreator creator = new GameObject("Creator").AddComponent<IglooCameraCreator>();
            creator.iglooCameras = new[] { Prefab<IglooSpoutCamera>(), Prefab<IglooCubeCameraBasic>() };
            Scene.Frames(2);
            // Cube is the second prefab, so its presence shows the argument overrode the default
            // first rig.
            Assert.NotNull(Object.FindObjectOfType<IglooCubeCameraBasic>());
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.True(Scene.Until(() => warper.Any(m => m.address == "/spout/reset")));
        }
        finally { ReadCommandLineArgs.Args = System.Environment.GetCommandLineArgs(); }
    }

    // What --igloo asks of the 360° viewer: the room's cameras on, the desktop camera and its listener off.
    [Fact]
    public void TheViewerSwitchesToTheRoomsCameras()
    {
        Scene.Offline();
        Camera desktop = Camera.main;
        GameObject room = new GameObject("IglooCameras");
        // The room's camera object starts inactive, so that its activation can only come from the
        // viewer.
        room.SetActive(false);
        room.AddComponent<Camera>();
        Scene360 viewer = new GameObject("Viewer").AddComponent<Scene360>();
        viewer.IglooCameras = new[] { room };
        // Forcing the igloo mode has the same effect as the command-line option, and it applies
        // after one frame.
        viewer.ForceCameraMode = Scene360.SpecialCameraMode.igloo;
        Scene.Frames(1);
        Assert.Equal(Scene360.SpecialCameraMode.igloo, viewer.CameraMode);
        Assert.True(room.activeSelf);
        Assert.False(desktop.enabled);
        Assert.False(desktop.GetComponent<AudioListener>().enabled);
    }

    // Counter-clockwise, the camera's tilt eases out from its few degrees, whatever the player's heading.
    [Fact]
    public void ReturningToFlatEasesTheTiltOut()
    {
        GameObject rig = Scene.New("Rig");
        // The rig is inactive so IglooCamera's own frame updates do not move it, and the coroutine
        // is stepped by hand.
        rig.SetActive(false);
        IglooCamera cam = rig.AddComponent<IglooCamera>();
        cam.player = new GameObject("Player");
        // The player faces 45 degrees, to show the result does not depend on heading.
        cam.player.transform.rotation = Quaternion.Euler(0, 45, 0);
        System.Collections.IEnumerator ease = cam.returnToFlat(-10f, false);
        // One MoveNext runs the coroutine up to its first yield.
        Assert.True(ease.MoveNext());
        // After that first step the tilt from identity lies between 1 and 10.5 degrees: some tilt
        // still remains, and not much more than the -10 passed in.
        Assert.InRange(Quaternion.Angle(rig.transform.rotation, Quaternion.identity), 1f, 10.5f);
    }
}
