/*
 * An Interaction subclass with an empty Interact override and a ScriptSystem2 field.
 */
using UnityEngine;

public class ScriptAndSet : Interaction
{
    ScriptSystem2 Current;

    public override void Interact(Interactor I)
    {
    }


}
