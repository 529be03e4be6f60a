/*
 * Starts a named script file on the core object and stays Running until the returned reference
 * compares equal to null.
 */
using UnityEngine;

public class RunScriptInteraction : Interaction
{
    public string ScriptName = string.Empty;
    ScriptSystem2 Current;

    public override void Interact(Interactor I)
    {
        Current = ScriptSystem2.RunFile(DataCore.GetCore(), ScriptName);
        Running = true;
    }

    public void Update()
    {
        if (Running && Current == null)
        {
            Running = false;
        }
    }
}
