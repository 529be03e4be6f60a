/*
 * Turns this object by pitch and yaw, from mouse drags or from timed rotations, and registers
 * itself with ControlSystem on Start. RotateTo, which SetRotation and LookAt both reach, stores a
 * start and a target rotation; each Update slerps between them over about 1/RotationSpeed seconds
 * and writes the result into Pitch and Yaw. A left-button drag that did not begin over UI then
 * adds the scaled mouse movement, unless LockMovement is set. Every non-VR frame rebuilds the
 * local rotation from Pitch and -Yaw with zero roll.
 */
using UnityEngine;

public class MouseMovement : MonoBehaviour, IControlMethod
{
    bool Holding;
    public Vector2 InitialPos;
    public float Scaling = 10f;
    public float Yaw;
    public float Pitch;
    public bool VRMode;
    public Quaternion QOffset = Quaternion.identity;
    public GameObject MainCam;
    public GameObject MainScene;
    Vector2 Offset;
    public bool LockMovement;
    public bool Rotating;
    Quaternion StartRot = Quaternion.identity;
    Quaternion TargetRot = Quaternion.identity;
    Quaternion CurrentRot = Quaternion.identity;
    /// <summary>
    /// Slerp progress from 0 to 1; the starting value of 1 means no rotation runs until RotateTo is
    /// called.
    /// </summary>
    float RotationTime = 1;
    public float Threshold = 0.01f;
    public float RotationSpeed = 1f;
    void Start()
    {
        ControlSystem.ActiveControlMethod(this);
    }

    public void DisableController()
    {
        LockMovement = true;
    }

    public void EnableController()
    {
        LockMovement = false;
    }

    /// <summary>
    /// Copies the current rotation into Pitch and Yaw so the next Update does not snap back to
    /// stale angles.
    /// </summary>
    public void Sync()
    {
        Pitch = transform.localRotation.eulerAngles.x;
        Yaw = -transform.localRotation.eulerAngles.y;
    }

    public void LookAt(Vector3 V)
    {
        Quaternion Q = Quaternion.LookRotation(V - transform.position);
        // Converts the world rotation into parent-local space, because RotateTo works on
        // localRotation.
        SetRotation(transform.parent == null ? Q : Quaternion.Inverse(transform.parent.rotation) * Q);
    }

    public void SetRotation(Quaternion Q)
    {
        RotateTo(Q);
    }

    public void ResetCamera()
    {
    }
    public void NudgeCamera(float Nudge)
    {
        Yaw += Nudge;

        //Now we reset dragging position.
        InitialPos = Input.mousePosition;
        transform.localRotation = Quaternion.Euler(Pitch,-Yaw,0);
    }

    public void RotateTo(Quaternion newRotation)
    {
        TargetRot = newRotation;
        StartRot = transform.localRotation;
        Rotating = true;
        RotationTime = 0;
    }

    void Update()
    {
        if (VRMode)
            return;
        // While a rotation runs, the slerp overwrites Pitch and Yaw every frame, so dragging has
        // no lasting effect until it finishes. With RotationSpeed 2 it takes about 0.5 s.
        if (RotationTime < 1)
        {
            RotationTime += Time.deltaTime * RotationSpeed;
            
            if (RotationTime > 1)
            {
                RotationTime = 1;
            }
            CurrentRot = Quaternion.Slerp(StartRot, TargetRot, RotationTime);

            Pitch = CurrentRot.eulerAngles.x;
            Yaw = -CurrentRot.eulerAngles.y;

            Rotating = true;
        }
        else
        {
            Rotating = false;
        }
        bool OverGameObject = false;
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            // Over UI only a release is tracked, so a drag can end there but cannot start there.
            if (Input.GetMouseButtonUp(0))
            {
                Holding = false;
            }
            OverGameObject = true;
        }
        
        if (!OverGameObject)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Holding = true;
                InitialPos = Input.mousePosition;
            }

            if (Input.GetMouseButtonUp(0))
            {
                Holding = false;
            }
            
            Offset = new Vector2(Input.mousePosition.x - InitialPos.x, Input.mousePosition.y - InitialPos.y);
            if (Holding==true && !LockMovement)
            {
                // InitialPos moves every frame, so Offset is the pixel motion since the last
                // frame: 5 pixels to the right with Scaling 10 adds 50 to Yaw.
                InitialPos = Input.mousePosition;
                Yaw += Offset.x * Scaling;
                Pitch += Offset.y * Scaling;
                
                transform.localRotation = Quaternion.Euler(Pitch,-Yaw,0);
            }
        }
        
        transform.localRotation = Quaternion.Euler(Pitch,-Yaw,0);
    }

    float GetYaw(Quaternion Q)
    {
        return Q.eulerAngles.z;
    }

    float GetRoll(Quaternion Q)
    {
        GameObject Temp = new GameObject();
        Transform T = Temp.transform;
        T.localRotation = Q;
        T.Rotate(0, 0, T.localEulerAngles.z * -1);
        Destroy(Temp);
        return T.localEulerAngles.x;
    }

    float GetPitch(Quaternion Q)
    {
        GameObject Temp = new GameObject();
        Transform T = Temp.transform;
        T.localRotation = Q;
        T.Rotate(0, 0, T.localEulerAngles.z * -1);
        T.Rotate(T.localEulerAngles.x * -1, 0, 0);
        Destroy(Temp);
        return T.localEulerAngles.y;
    }

}
