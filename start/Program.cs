// The ARDI client: builds the core scene and runs frames until Application.Quit.
// Arguments reach the scripts through Environment.GetCommandLineArgs, as in Unity: --server 127.0.0.1
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        CoreScene.Build();
        Player.Run();
        // Unity's player ends every thread when it quits.
        System.Environment.Exit(0);
    }
}
