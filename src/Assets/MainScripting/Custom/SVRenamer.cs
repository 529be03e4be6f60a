/*
 * Renames the referenced shared property to NewName as soon as it has at least one user, or after
 * five frames without any, then destroys this component.
 */
using UnityEngine;

public class SVRenamer : MonoBehaviour
{
    public SharedProperty Property;
    public string NewName;

    private int Frames = 5;

    void Update()
    {
        if (Property.Users != null && Property.Users.Count > 0)
        {
            Property.Name = NewName;
            Destroy(this);
        }
        else
        {
            Frames--;

            if (Frames <= 0)
            {
                Property.Name = NewName;
                Destroy(this);
            }
        }
    }
}
