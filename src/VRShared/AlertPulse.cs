/*
 * Pulses the object's scale evenly between Min and Max. current moves at Rate units per second and
 * reverses direction at each bound. It starts at Max while heading up, so the first frame clamps
 * it and turns it downward.
 */
using UnityEngine;

public class AlertPulse : MonoBehaviour
{
    public float Max = 0.35f;
    public float Min = 0.25f;
    public float Rate = 1;

    float current;
    Vector3 MinV;
    Vector3 MaxV;
    bool up = true;
    // Use this for initialization
    void Start ()
    {
        current = Max; 
    }
	
	// Update is called once per frame
	void Update ()
    {
        // Rebuilt every frame, so changes to Min or Max in the inspector take effect at once.
        MinV.x = MinV.y = MinV.z = Min;
        MaxV.x = MaxV.y = MaxV.z = Max;
        if (up)
        {
            current += Time.deltaTime * Rate;
            if (current > Max)
            {
                current = Max;
                up = false;
            }
        }
        else
        {
            current -= Time.deltaTime * Rate;
            if (current < Min)
            {
                current = Min;
                up = true;
            }
        }

        // Fraction runs from 0 at Min to 1 at Max; with the defaults, a current of 0.3 gives 0.5.
        float Fraction = (current - Min) / (Max - Min);
        transform.localScale = Vector3.Slerp(MinV, MaxV, Fraction);

    }
}
