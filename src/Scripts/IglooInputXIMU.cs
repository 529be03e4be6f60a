/*
 * Feeds x-IMU Euler angles from OSC into the inherited heading, pitch and roll, and sends
 * /ximu/calibrate through IglooOSC's shared warper sender when the right thumbstick button is
 * pressed.
 */
using UnityEngine;
using Igloo;
using OscSimpl;

public class IglooInputXIMU : IglooInput
{

    private static IglooInputXIMU instance;
    private OscIn oscIn;
    private OscOut oscOut;

    public static IglooInputXIMU Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<IglooInputXIMU>();
            }
            return instance;
        }
    }

    void Start()
    {
        oscIn = IglooOSC.Instance.oscIn;
        oscOut = IglooOSC.Instance.oscOutWarper;
        oscIn.Map("/ximu/euler", setRotationValues);
    }

    void Update()
    {
        if (Input.GetButtonDown("Igloo_XboxRightThumbstick"))
        {
            string address = "/ximu/calibrate";
            Debug.Log("Sending OSC message using, OSC Address -  " + address);
            oscOut.Send(address, 1);
        }
    }

    void setRotationValues(OscMessage message)
    {
        // Arguments arrive as pitch, roll, heading. Heading is negated, and all values are used as
        // received, without the scaling GyrOSC applies.
        heading = -(float)message.args[2];
        pitch = (float)message.args[0];
        roll = (float)message.args[1];
    }

    void OnDisable()
    {
        oscIn.UnmapAll("/ximu/euler");
    }
}
