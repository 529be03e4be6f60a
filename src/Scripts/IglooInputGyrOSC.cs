/*
 * Turns GyrOSC messages into player input. Gyro messages set the inherited heading, pitch and
 * roll, button messages set or clear axes of a movement vector, and an ipport message opens a
 * sender back to the announced address. The receiver is IglooOSC's shared OscIn, while the OscOut
 * is a component added to this object in Start. Pressing the right thumbstick button sends
 * /reorient through that OscOut, but only once an Open has succeeded.
 */
using UnityEngine;
using Igloo;
using OscSimpl;

public class IglooInputGyrOSC : IglooInput
{

    /// <summary>
    /// Each axis holds -1, 0 or 1 and keeps its value until a release message for a button on that
    /// axis clears it.
    /// </summary>
    private Vector3 movementAxis = new Vector3();
    private static IglooInputGyrOSC instance;
    private OscIn oscIn;
    private OscOut oscOut;
    private string gyroIP;
    private int gyroPort;
    /// <summary>
    /// True only after the most recent Open succeeded; Update refuses to send while it is false.
    /// </summary>
    private bool isSendGyrOSCSetup = false;
    public bool debug = false;

    public static IglooInputGyrOSC Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<IglooInputGyrOSC>();
            }
            return instance;
        }
    }

    public Vector3 MovememtAxis
    {
        get
        {
            return movementAxis;
        }
        set
        {
            movementAxis = value;
        }
    }

    void Start()
    {
        oscIn = IglooOSC.Instance.oscIn;
        oscOut = gameObject.AddComponent<OscOut>();
        oscIn.Map("/gyrosc/player/gyro", setRotationValues);
        oscIn.Map("/gyrosc/player/button", setButtonValues);
        oscIn.Map("/gyrosc/player/ipport", setIPPort);
    }

    void Update()
    {
        if (Input.GetButtonDown("Igloo_XboxRightThumbstick"))
        {
            if (isSendGyrOSCSetup == false)
            {
                Debug.LogWarning("IglooInputGyrSOC - GyroOSC sending not setup");
            }
            else
            {
                string address = "/reorient";
                Debug.Log("Sending OSC message using, OSC Address -  " + address);
                oscOut.Send(address, 1);
            }

        }
    }

    void setRotationValues(OscMessage message)
    {
        if (debug == true)
        {
            Debug.Log("IglooGyrOSC rotation values -  " + message);
        }
        // Gyro values are radians scaled to degrees with signs flipped: ±π/2 maps to ∓65 for pitch
        // and roll, and ±π maps to ∓180 for heading. For example, x = π/4 gives pitch -32.5 and z
        // = π/2 gives heading -90.
        float x = (float)message.args[0];
        float y = (float)message.args[1];
        float z = (float)message.args[2];
        pitch = -(x / (Mathf.PI / 2)) * 65f;
        heading = -(z / (Mathf.PI)) * 180f;
        roll = -(y / (Mathf.PI / 2)) * 65f;
    }

    void setButtonValues(OscMessage message)
    {

        // args[0] is the button number and args[1] is 1 on press and 0 on release. Buttons 1 and 2
        // drive x, 3 and 9 drive z, and 8 and 7 drive y. For example, (3, 1) sets z to -1 and (3,
        // 0) sets it back to 0; other button numbers change nothing.
        if ((int)message.args[1] == 1 && (int)message.args[0] == 1)
        {
            movementAxis.x = 1f;
        }
        if ((int)message.args[1] == 0 && (int)message.args[0] == 1)
        {
            movementAxis.x = 0f;
        }
        if ((int)message.args[1] == 1 && (int)message.args[0] == 2)
        {
            movementAxis.x = -1f;
        }
        if ((int)message.args[1] == 0 && (int)message.args[0] == 2)
        {
            movementAxis.x = 0f;
        }
        if ((int)message.args[1] == 1 && (int)message.args[0] == 3)
        {
            movementAxis.z = -1f;
        }
        if ((int)message.args[1] == 0 && (int)message.args[0] == 3)
        {
            movementAxis.z = 0f;
        }
        if ((int)message.args[1] == 1 && (int)message.args[0] == 9)
        {
            movementAxis.z = 1f;
        }
        if ((int)message.args[1] == 0 && (int)message.args[0] == 9)
        {
            movementAxis.z = 0f;
        }
        if ((int)message.args[1] == 1 && (int)message.args[0] == 8)
        {
            movementAxis.y = -1f;
        }
        if ((int)message.args[1] == 0 && (int)message.args[0] == 8)
        {
            movementAxis.y = 0f;
        }
        if ((int)message.args[1] == 1 && (int)message.args[0] == 7)
        {
            movementAxis.y = 1f;
        }
        if ((int)message.args[1] == 0 && (int)message.args[0] == 7)
        {
            movementAxis.y = 0f;
        }
    }

    /// <summary>
    /// Reopens the sender only when the IP or port differs from the stored pair, so repeated
    /// announcements of the same address leave an open connection alone.
    /// </summary>
    void setIPPort(OscMessage message)
    {
        Debug.Log(message);
        string ip = (string)message.args[0];
        int port = (int)message.args[1];
        if (gyroIP != ip || gyroPort != port)
        {
            gyroIP = ip;
            gyroPort = port;
            createGyrOSCSender(gyroIP, gyroPort);

        }
    }

    void createGyrOSCSender(string ip, int port)
    {
        // Cleared first so that, if Open fails, the flag stays false and Update keeps refusing to
        // send.
        isSendGyrOSCSetup = false;
        if (oscOut.isOpen == true)
        {
            oscOut.Close();
        }
        isSendGyrOSCSetup = oscOut.Open(port,ip);

    }

    void OnDisable()
    {
        oscIn.UnmapAll("/gyrosc/player/gyro");
        oscIn.UnmapAll("/gyrosc/player/button");
        oscIn.UnmapAll("/gyrosc/player/ipport");
    }

}
