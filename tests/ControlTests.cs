/*
 * Exercises the view and movement controls of an offline scene: the static ControlSystem API, the
 * MouseMovement look component, and the components that move the view (MoveTo, MoveToWithFocus,
 * FlyRoute and Teleport). Each test calls Start, which loads the offline scene and runs one frame
 * so the scene's components are set up before MouseMovement is looked up. Input is simulated by
 * setting Input.mousePosition and the mouseDown, mouseUp and down collections, then advancing
 * frames with Scene.Frames. Movement tests raise Time.timeScale so motion finishes in fewer
 * frames, and use Scene.Until to wait until a component disables or destroys itself.
 */
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class ControlTests
{
    /// <summary>
    /// Returns the scene's MouseMovement after one frame; by then it is the active control method,
    /// as the first test asserts.
    /// </summary>
    static MouseMovement Start()
    {
        Scene.Offline();
        Scene.Frames(1);
        return Object.FindObjectOfType<MouseMovement>();
    }

    [Fact]
    public void TheMouseLookIsTheActiveControlAndTakesTheControlCalls()
    {
        MouseMovement look = Start();
        Assert.Same(look, ControlSystem.GetActiveControlMethod());
        ControlSystem.LookAt(new Vector3(10, 0, 0));
        // LookAt turns the view over several frames, so the wait ends only once rotation has
        // stopped and forward is within a degree of +X, the direction of the target from the
        // origin.
        Assert.True(Scene.Until(() => !look.Rotating && Vector3.Angle(look.transform.forward, Vector3.right) < 1f));

        ControlSystem.SetRotation(Quaternion.Euler(0, 180, 0));
        Assert.True(Scene.Until(() => Vector3.Angle(look.transform.forward, Vector3.back) < 1f));
        look.transform.localRotation = Quaternion.Euler(10, 20, 0);
        // Tare reads the current local rotation back into Pitch and Yaw; a 20 degree Euler y turn
        // gives Yaw -20, so Yaw's sign is opposite to the Euler angle.
        ControlSystem.Tare();
        Assert.Equal(10f, look.Pitch, 3);
        Assert.Equal(-20f, look.Yaw, 3);

        GameObject mover = new GameObject("Mover");
        // Locking with an owner object sets LockMovement on the look and isLocked globally;
        // unlocking with the same object releases both and re-reads the rotation set while locked,
        // giving Yaw -90 for a 90 degree turn.
        ControlSystem.LockControl(mover);
        Assert.True(look.LockMovement);
        Assert.True(ControlSystem.isLocked);
        look.transform.localRotation = Quaternion.Euler(0, 90, 0);
        ControlSystem.UnlockControl(mover);
        Assert.False(look.LockMovement);
        Assert.Equal(-90f, look.Yaw, 3);
    }

    [Fact]
    public void UILocksBlockoutsAndConsumedInputLastAFrame()
    {
        Start();
        GameObject panel = new GameObject("Panel");
        // A UI lock counts as UI being active, and once released it leaves no control lock behind.
        ControlSystem.LockUI(panel);
        Assert.True(ControlSystem.isUIActive());
        ControlSystem.UnlockUI(panel);
        Assert.False(ControlSystem.isLocked);

        // BlockoutTest is true where input is allowed. A new rectangle does not block in the frame
        // it is added; it blocks (50,50) for the next frame while (150,50) outside it stays open,
        // then it expires a frame later.
        ControlSystem.BlockoutRect(new Rect(0, 0, 100, 100));
        Assert.True(ControlSystem.BlockoutTest(new Vector2(50, 50)));
        Scene.Frames(1);
        Assert.False(ControlSystem.BlockoutTest(new Vector2(50, 50)));
        Assert.True(ControlSystem.BlockoutTest(new Vector2(150, 50)));
        Scene.Frames(1);
        Assert.True(ControlSystem.BlockoutTest(new Vector2(50, 50)));

        // Consumed-input flags hold only for the current frame and are cleared by the next.
        ControlSystem.ConsumeMouseInput();
        ControlSystem.ConsumeKeyboardInput();
        Assert.True(ControlSystem.ConsumedMouseInput() && ControlSystem.ConsumedKeyboardInput());
        Scene.Frames(1);
        Assert.False(ControlSystem.ConsumedMouseInput() || ControlSystem.ConsumedKeyboardInput());
    }

    [Fact]
    public void DraggingTurnsTheViewUnlessLocked()
    {
        MouseMovement look = Start();
        // With Scaling 0.5, the drag from (100,100) to (140,120) is 40 by 20 pixels, giving 20
        // degrees of yaw and 10 of pitch.
        look.Scaling = 0.5f;
        Input.mousePosition = new Vector3(100, 100);
        // The press frame records where the drag starts; the movement is applied on the following
        // frame.
        Input.mouseDown[0] = true;
        Scene.Frames(1);
        Input.mouseDown[0] = false;
        Input.mousePosition = new Vector3(140, 120);
        Scene.Frames(1);
        Assert.Equal(20f, look.Yaw);
        Assert.Equal(10f, look.Pitch);

        // A MouseLock whose drag has begun holds the view still: moving the mouse another 60
        // pixels leaves Yaw at 20 until EndDrag and the button release.
        MouseLock ui = look.gameObject.AddComponent<MouseLock>();
        ui.MM = look;
        ui.OnDrag();
        Input.mousePosition = new Vector3(200, 120);
        Scene.Frames(1);
        Assert.Equal(20f, look.Yaw);
        ui.EndDrag();
        Input.mouseUp[0] = true;
        Scene.Frames(1);
        Input.mouseUp[0] = false;
        // NudgeCamera adds its angle straight to Yaw, 20 + 5 = 25.
        look.NudgeCamera(5f);
        Assert.Equal(25f, look.Yaw);
    }

    [Fact]
    public void MoveToAndMoveToWithFocusArriveUnderAControlLock()
    {
        MouseMovement look = Start();
        GameObject walker = new GameObject("Walker");
        GameObject spot = new GameObject("Spot");
        spot.transform.position = new Vector3(6, 0, 8);
        spot.transform.rotation = Quaternion.Euler(0, 90, 0);
        // MoveTo takes the control lock in its first frame, walks the object to Target, and
        // disables itself on arrival, which releases the lock.
        MoveTo m = walker.AddComponent<MoveTo>();
        m.Target = spot.transform;
        Time.timeScale = 5f;
        Scene.Frames(1);
        Assert.True(ControlSystem.isLocked);
        Assert.True(Scene.Until(() => !m.enabled));
        Assert.True(walker.transform.position == new Vector3(6, 0, 8));
        Assert.False(ControlSystem.isLocked);
        // A MoveTo with no Target destroys itself within two frames without taking the lock.
        MoveTo nowhere = walker.AddComponent<MoveTo>();
        Scene.Frames(2);
        Assert.False(nowhere);
        Assert.False(ControlSystem.isLocked);

        MoveToWithFocus f = walker.AddComponent<MoveToWithFocus>();
        f.Target = new GameObject("Door").transform;
        f.LookAtTarget = spot.transform;
        // Go takes the lock at once; Target is a new object at the origin, so the walker stays
        // there and ends facing LookAtTarget at (6,0,8).
        f.Go();
        Assert.True(ControlSystem.isLocked);
        Assert.True(Scene.Until(() => !ControlSystem.isLocked));
        Assert.Equal(Vector3.zero, walker.transform.position);
        Assert.True(Vector3.Angle(walker.transform.forward, spot.transform.position) < 1f);
    }

    [Fact]
    public void AFlightFollowsItsRouteAndEscapeCancelsIt()
    {
        Start();
        Time.timeScale = 5f;
        // The flight runs on the camera's parent, the rig that carries the main camera.
        Transform rig = Camera.main.transform.parent;
        GameObject valve = new GameObject("Valve");
        valve.transform.position = new Vector3(0, 0, 12);
        FlyRoute fly = rig.gameObject.AddComponent<FlyRoute>();
        fly.Speed = 8f;
        fly.Destination = valve;
        // After one frame the flight is routing under a control lock; it destroys itself on
        // arrival, having moved the rig past z 10 toward the valve at z 12.
        Scene.Frames(1);
        Assert.True(fly.Routing);
        Assert.True(ControlSystem.isLocked);
        Assert.True(Scene.Until(() => !fly));
        Assert.True(rig.position.z > 10f);
        Assert.False(ControlSystem.isLocked);

        rig.position = Vector3.zero;
        fly = rig.gameObject.AddComponent<FlyRoute>();
        NavMeshPath path = new NavMeshPath();
        NavMesh.CalculatePath(Vector3.zero, new Vector3(30, 0, 0), NavMesh.AllAreas, path);
        // This flight is given a precomputed NavMesh path along +X and CreatePath is called too;
        // the escape two frames later must end it before it nears the valve.
        fly.SetPath(path);
        fly.Destination = valve;
        fly.CreatePath(valve);
        Scene.Frames(2);
        // Escapable.Escape cancels the flight, which is destroyed by the next frame and releases
        // the lock.
        Escapable.Escape();
        Scene.Frames(1);
        Assert.False(fly);
        Assert.False(ControlSystem.isLocked);
        Assert.True(rig.position.z < 10f);
    }

    [Fact]
    public void TeleportFadesMovesTheCameraAndGoes()
    {
        Start();
        Time.timeScale = 5f;
        GameObject dest = GameObject.CreatePrimitive(PrimitiveType.Cube);
        dest.transform.position = new Vector3(20, 0, 5);
        Teleport t = new GameObject("Teleporter").AddComponent<Teleport>();
        t.Dest = dest;
        // Teleport destroys itself when done; with the cube at (20,0,5) the camera ends at
        // (17,2,5), turned to face the cube.
        Assert.True(Scene.Until(() => !t));
        Vector3 at = Camera.main.transform.position;
        Assert.Equal(new Vector3(17f, 2f, 5f), at);
        Assert.True(Vector3.Angle(Camera.main.transform.forward, dest.transform.position - at) < 1f);
    }

}
