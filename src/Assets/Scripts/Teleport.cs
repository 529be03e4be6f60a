/*
 * Fades a full-screen texture in using Percentage from a LinearTimer built with 1 as its alpha.
 * When the timer reaches high, it moves the main camera to a navmesh point near Dest, aims it at
 * Dest, calls ControlSystem.Tare and reverses the timer. When the timer reaches low, the component
 * removes itself.
 */
using UnityEngine;
using UnityEngine.AI;

public class Teleport : MonoBehaviour
{
    LinearTimer Porting;

    public Texture2D Tex;

    public GameObject Dest;

    // Start is called before the first frame update
    void Start()
    {
        Porting = new LinearTimer(1f);
        Porting.Start();
    }

    void OnGUI()
    {
        GUI.color = new Color(1f, 1f, 1f, Porting.Percentage);

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Tex);

        GUI.color = Color.white;
    }

    // Update is called once per frame
    void Update()
    {
        Porting.Update();
        if (Porting.State == Timer.TimerState.high)
        {
            NavMeshHit hit;
            // Searches within 8 units on area mask 1; if nothing is found the camera stays put,
            // but Tare and the fade-out still run.
            if (NavMesh.SamplePosition(Dest.transform.position, out hit, 8f, 0x1))
            {
                // The camera sits 2 units above the sampled navmesh point.
                Camera.main.transform.position = new Vector3(hit.position.x, hit.position.y + 2, hit.position.z);
                // A point closer than 3 units to Dest is pushed 2.5 units farther away
                // horizontally. Example: a point 1 unit from Dest moves to 3.5 units, then is
                // re-sampled within 1 unit.
                if ((hit.position - Dest.transform.position).magnitude < 3)
                {
 
                    Vector3 hitpos = new Vector3(hit.position.x, hit.position.y, hit.position.z);
                    Vector3 zeroedpos = new Vector3(Dest.transform.position.x, hit.position.y, Dest.transform.position.z);
                    float mg = (hitpos - zeroedpos).magnitude;

                    float A = 2.5f / mg;
                    Vector3 NewPos = hitpos;
                    NewPos = hitpos + (hitpos - zeroedpos) * A;

                    if (NavMesh.SamplePosition(NewPos, out hit, 1f, 0x1))
                    {
                        Camera.main.transform.position = new Vector3(hit.position.x, hit.position.y + 2, hit.position.z);
                    }
                }

                Camera.main.transform.LookAt(Dest.transform);
                
            }

            ControlSystem.Tare();
            Porting.Downwards();
        }

        // Destroy(this) removes only this component, not its GameObject.
        if (Porting.State == Timer.TimerState.low)
        {
            // Unregister self.
            Destroy(this);
        }
    }
}
