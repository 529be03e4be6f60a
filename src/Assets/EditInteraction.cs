/*
 * An Interaction that is always ready and only logs when used.
 */
using UnityEngine;

public class EditInteraction : Interaction
{
    public override void Interact(Interactor I)
    {
        Debug.Log("It's time to begin editing this little biatch!");
    }

    public override bool isReady()
    {
        return true;
    }

}
