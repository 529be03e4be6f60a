/*
 * Base component holding heading, pitch and roll values. Subclasses write them directly into the
 * protected fields, and other code reads or overwrites them through the matching properties.
 */
using UnityEngine;
using Igloo;
using OscSimpl;

public class IglooInput : MonoBehaviour
{

    protected float heading = 0f;
    protected float pitch = 0f;
    protected float roll = 0f;
    protected string controllerName = "UnityReceiver";

    public float Heading
    {
        get
        {
            return heading;
        }
        set
        {
            heading = value;
        }
    }

    public float Pitch
    {
        get
        {
            return pitch;
        }
        set
        {
            pitch = value;
        }
    }

    public float Roll
    {
        get
        {
            return roll;
        }
        set
        {
            roll = value;
        }
    }

}
