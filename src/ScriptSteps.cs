/*
 * Defines the step types that ScriptSystem2 creates from the XML element names of a script. Each
 * step overrides Begin to act on objects found through Parent's name lookup. Timed steps record a
 * start time and then interpolate in OnUpdate until the elapsed fraction passes 1. Cleanup puts
 * back what the step changed (rotation, position, property value or UI state) when the runner
 * tears the script down in reverse order, and Skip jumps to the end state. Instant steps call
 * Finished inside Begin; blocking steps set State to blocking so the runner waits for them.
 * StandaloneScriptPoint runs a single step outside any script by hosting it on a temporary
 * GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes an inactive object active. Target must have the "Base/Child" form, because
/// GetInactiveObjectByName only searches beneath a named base object and returns null for a plain
/// name.
/// </summary>
public class activate : ScriptStep {
    public string Target = string.Empty;

    public override void Begin() {
        GameObject GO = Parent.GetInactiveObjectByName(Target);
        GO.SetActive(true);
        Finished();
    }
}

/// <summary>
/// Enables renderers without touching the active flag. An XML element named "unhide" resolves here
/// through the runner's "script" prefix fallback. A target that is not found just ends the step.
/// </summary>
public class scriptunhide : ScriptStep {
    public string Target = string.Empty;
    /// <summary>
    /// Read through BoolActive. When it is true, GetComponentsInChildren covers the object and its
    /// active descendants; otherwise only the object's own renderer changes.
    /// </summary>
    public string IncludeChildren = "yes";

    public override void Begin() {
        GameObject GO = Parent.GetObjectByName(Target);
        if (GO == null) {
            Finished();
            return;
        }

        if (BoolActive(IncludeChildren)) {
            Renderer[] AllRen = GO.GetComponentsInChildren<Renderer>();
            foreach (Renderer REN in AllRen) {
                REN.enabled = true;
            }
        } else {
            Renderer RN = GO.GetComponent<Renderer>();
            if (RN != null) {
                RN.enabled = true;
            }
        }

        Finished();
    }
}

/// <summary>
/// Mirror of scriptunhide that disables renderers. The XML element "hide" maps here.
/// </summary>
public class scripthide : ScriptStep {
    public string Target = string.Empty;
    public string IncludeChildren = "yes";

    public override void Begin() {
        GameObject GO = Parent.GetObjectByName(Target);
        if (GO == null) {
            Finished();
            return;
        }

        if (BoolActive(IncludeChildren)) {
            Renderer[] AllRen = GO.GetComponentsInChildren<Renderer>();
            foreach (Renderer REN in AllRen) {
                REN.enabled = false;
            }
        } else {
            Renderer RN = GO.GetComponent<Renderer>();
            if (RN != null) {
                RN.enabled = false;
            }
        }

        Finished();
    }
}

/// <summary>
/// Turns the main camera toward Target over Timing seconds. Target is resolved with Parent.Get, so
/// an inactive "Base/Child" path also works.
/// </summary>
public class cameralookat : ScriptStep {
    public string Target;

    private Quaternion Start;
    private Quaternion End;

    public float Timing = 2.0f;

    private float StartTime;

    private Camera Cam;

    public override void Begin() {
        Start = Camera.main.transform.rotation;
        GameObject OB = Parent.Get(Target);
        Cam = Camera.main;
        // LookAt is used only to work out the final rotation. The start rotation is restored in
        // the same frame, so the jump is never rendered.
        Cam.transform.LookAt(OB.transform);
        End = Cam.transform.rotation;
        Cam.transform.rotation = Start;
        StartTime = Time.time;
    }

    public override void OnUpdate() {
        // Fraction of the duration. With Timing 2, 0.5s elapsed gives 0.25, which SmoothStep turns
        // into 0.15625, and 1s gives 0.5. SmoothStep clamps its input, so frames past the end hold
        // End.
        float Percentage = (Time.time - StartTime) / Timing;
        if (Percentage > 1.0f) {
            Finished();
        }

        Cam.transform.rotation = Quaternion.Slerp(Start, End, Mathf.SmoothStep(0.0f, 1.0f, Percentage));
    }

    /// <summary>
    /// The runner calls Cleanup when the whole script ends, so the camera returns to its rotation
    /// from before the step.
    /// </summary>
    public override void Cleanup() {
        Cam.transform.rotation = Start;
    }

    public override void Skip() {
        Cam.transform.rotation = End;
    }
}

/// <summary>
/// Deactivates the target and every descendant.
/// </summary>
public class deactivate : ScriptStep {
    public string Target;

    public override void Begin() {
        GameObject GO = Parent.GetObjectByName(Target);
        Deactivate(GO);
        Finished();
    }

    /// <summary>
    /// Depth-first: children are cleared before their parent.
    /// </summary>
    private void Deactivate(GameObject GO) {
        for (int i = 0; i < GO.transform.childCount; i++) {
            Deactivate(GO.transform.GetChild(i).gameObject);
        }
        GO.active = false;
    }
}

/// <summary>
/// Same easing as cameralookat, but rotates the object named Obj toward Target. If Target is
/// missing, Ob stays null, which is why Cleanup and Skip check it.
/// </summary>
public class lookat : ScriptStep {
    public string Target;
    public string Obj;
    public float Timing = 2.0f;

    private Quaternion Start;
    private Quaternion End;

    private float StartTime;

    private GameObject Ob;

    public override void Begin() {
        Debug.Log("Looking At " + Target);
        GameObject OB = Parent.GetObjectByName(Target);
        if (OB == null) {
            Debug.Log("Can't Find The Object!");
            Finished();
            return;
        }

        Ob = Parent.GetObjectByName(Obj);
        Start = Ob.transform.rotation;

        Ob.transform.LookAt(OB.transform);
        End = Ob.transform.rotation;
        Ob.transform.rotation = Start;
        StartTime = Time.time;
    }

    public override void OnUpdate() {
        float Percentage = (Time.time - StartTime) / Timing;
        if (Percentage > 1.0f) {
            Finished();
        }

        Ob.transform.rotation = Quaternion.Slerp(Start, End, Mathf.SmoothStep(0.0f, 1.0f, Percentage));
    }

    public override void Cleanup() {
        if (Ob != null) Ob.transform.rotation = Start;
    }

    public override void Skip() {
        if (Ob != null) Ob.transform.rotation = End;
    }
}

/// <summary>
/// Moves Target to the position of To plus an offset, eased over Timing seconds.
/// </summary>
public class moveobject : ScriptStep {
    public string Target;
    public string To;
    public string Offset;
    public float Timing = 2.0f;

    private Vector3 Start;
    private Vector3 End;

    private GameObject Ob;

    private float StartTime;

    public override void Begin() {
        Ob = Parent.GetObjectByName(Target);
        Start = Ob.transform.position;
        GameObject OB = Parent.GetObjectByName(To);

        // Without an Offset attribute the object ends at (1,1,1) from To. Offset is "x,y,z"; for
        // example "0,2,0" ends two units above To.
        Vector3 Of = new Vector3(1, 1, 1);
        if (!string.IsNullOrEmpty(Offset)) {
            string[] NO = Offset.Split(',');
            Of = new Vector3(float.Parse(NO[0]), float.Parse(NO[1]), float.Parse(NO[2]));
        }

        End = OB.transform.position + Of;
        Debug.Log("Moving To " + End);
        StartTime = Time.time;
    }

    public override void OnUpdate() {
        float Percentage = (Time.time - StartTime) / Timing;
        // Snaps to End once time runs out. The interpolation below then writes the same point,
        // because SmoothStep clamps the fraction.
        if (Percentage > 1.0f) {
            Ob.transform.position = End;
            Finished();
        }
        Ob.transform.position = new Vector3(Mathf.SmoothStep(Start.x, End.x, Percentage), Mathf.SmoothStep(Start.y, End.y, Percentage), Mathf.SmoothStep(Start.z, End.z, Percentage));
    }

    /// <summary>
    /// Returns the object to its start position when the script is torn down.
    /// </summary>
    public override void Cleanup() {
        Ob.transform.position = Start;
    }

    public override void Skip() {
        Ob.transform.position = End;
    }
}

/// <summary>
/// Only switches emission on. It neither calls Play nor waits.
/// </summary>
public class pulseemitter : ScriptStep {
    public string Target;

    public override void Begin() {
        GameObject GO = Parent.GetObjectByName(Target);
        ParticleSystem PS = GO.GetComponent<ParticleSystem>();
        PS.enableEmission = true;
        Finished();
    }
}

/// <summary>
/// Plays a particle system and finishes only after the system has been seen playing and then stops.
/// WasRunning keeps a first update that does not yet report isPlaying from ending the step, and a
/// system that keeps playing keeps the step open.
/// </summary>
public class emit : ScriptStep {
    public string Target;

    private ParticleSystem Sys;
    private bool WasRunning = false;

    public override void Begin() {
        GameObject GO = Parent.GetObjectByName(Target);
        Sys = GO.GetComponent<ParticleSystem>();
        Sys.enableEmission = true;
        Sys.Play();
        WasRunning = false;
    }

    public override void OnUpdate() {
        if (Sys.isPlaying) {
            WasRunning = true;
        }

        if (!Sys.isPlaying) {
            if (WasRunning == true) {
                Debug.Log("Emission Complete!");
                Finished();
            }
        }
    }
}

/// <summary>
/// Activates Obj and its whole hierarchy, places it at Target's position plus Offset, and turns it
/// to face Target.
/// </summary>
public class pointer : ScriptStep {
    public string Target;
    public string Obj;
    public string Offset;

    private Quaternion Start;
    private Quaternion End;

    public override void Begin() {
        GameObject OB = Parent.GetObjectByName(Obj);
        GameObject OH = Parent.GetObjectByName(Target);
        Activate(OB);

        // The default and the "x,y,z" format are the same as in moveobject.
        Vector3 Of = new Vector3(1, 1, 1);
        if (!string.IsNullOrEmpty(Offset)) {
            string[] NO = Offset.Split(',');
            Of = new Vector3(float.Parse(NO[0]), float.Parse(NO[1]), float.Parse(NO[2]));
        }

        OB.transform.position = OH.transform.position + Of;
        OB.transform.LookAt(OH.transform);
        Finished();
    }

    private void Activate(GameObject GO) {
        for (int i = 0; i < GO.transform.childCount; i++) {
            Activate(GO.transform.GetChild(i).gameObject);
        }
        GO.active = true;
    }

    private void Deactivate(GameObject GO) {
        for (int i = 0; i < GO.transform.childCount; i++) {
            Deactivate(GO.transform.GetChild(i).gameObject);
        }
        GO.active = false;
    }
}

/// <summary>
/// Hosts a single step on a new GameObject. Begin runs at once, OnUpdate runs every frame after,
/// and the host is destroyed once the step reports stopped or finished.
/// </summary>
public class StandaloneScriptPoint : MonoBehaviour {
    public ScriptStep Step;

    public static GameObject RunScriptStep(ScriptStep SS) {
        GameObject GO = new GameObject();
        StandaloneScriptPoint AG_Component = GO.AddComponent<StandaloneScriptPoint>();
        AG_Component.Step = SS;
        // State is set before Begin so that a step which changes State in Begin (finished,
        // blocking) overrides it.
        AG_Component.Step.State = ScriptStep.StepStyle.running;
        AG_Component.Step.Begin();

        return GO;
    }

    void Update() {
        Step.OnUpdate();
        // OnUpdate runs before the state check, so a step that finished in Begin still gets one
        // update.
        if (Step.State == ScriptStep.StepStyle.stopped ||
            Step.State == ScriptStep.StepStyle.finished) {
            Destroy(this.gameObject);
        }
    }
}

/// <summary>
/// Sets the object that GetObjectByName searches first for plain names. An empty Target or "none"
/// clears it. The lookup here uses GameObject.Find directly, so only active objects are found and
/// path forms are not resolved.
/// </summary>
public class focus : ScriptStep {
    public string Target;

    public override void Begin() {
        if (Target == string.Empty || Target == "none") {
            Parent.FocusedObject = null;
            Finished();
            return;
        }

        Parent.FocusedObject = GameObject.Find(Target);
        if (Parent.FocusedObject == null) {
            Debug.LogWarning("Instruction System: Focus Object '" + Target + "' Not Found");
        }
        Finished();
    }
}

public class comment : ScriptStep {
    public string Text = string.Empty;
    private ScriptSystemNewUI UI;

    public override void Begin() {
        UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        UI.Caption.text = Text;
        UI.UI.SetActive(true);
        // Persistent lets the runner move on while the caption stays up. At the end of the script
        // the runner calls Skip and OnFinish on it, and Cleanup hides the panel.
        State = StepStyle.persistent;
    }

    public override void Cleanup() {
        UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        UI.UI.SetActive(false);
        Finished();
        base.Cleanup();
    }
}

/// <summary>
/// Plays Name + ".ogg" from the script's folder through an AudioSource added to the main camera.
/// OnUpdate first polls the download, then the playback. Cleanup removes the AudioSource.
/// </summary>
public class voiceover : ScriptStep {
    public string Name = string.Empty;
    private AudioSource Src;

    private ScriptSystem2.ScriptResource Res;

    private bool HasPlayed = false;

    public override void Begin() {
        Src = Camera.main.gameObject.AddComponent<AudioSource>();
        Src.bypassEffects = true;
        Res = Parent.GetExternalResource(Name + ".ogg");
    }

    public override void Cleanup() {
        UnityEngine.Object.Destroy(Src);
        base.Cleanup();
    }

    public override void OnUpdate() {
        if (Res != null) {
            if (Res.State == ScriptSystem2.ScriptResource.DownloadState.failed) {
                Finished();
            }
            if (Res.State == ScriptSystem2.ScriptResource.DownloadState.success) {
                try {
                    Src.clip = Res.Content.GetAudioClip();
                    Src.Play();
                    // Clearing Res moves later updates into the playback branch below.
                    Res = null;
                } catch (Exception E) {
                    Debug.LogError("Unable to play script audio: " + E.Message);
                    Finished();
                    Res = null;
                    return;
                }
            }
            // While the download is still pending, nothing else runs this frame.
            return;
        } else {
            // Finishes once the clip has been seen playing and has stopped. A missing clip
            // finishes straight away.
            if (Src.clip != null) {
                if (Src.isPlaying) {
                    HasPlayed = true;
                } else {
                    if (HasPlayed) {
                        Finished();
                    }
                }
            } else {
                Finished();
            }
        }
        base.OnUpdate();
    }
}

/// <summary>
/// Swaps a property value for the length of the script. The old value is read as a string, Value is
/// written, and Cleanup writes the old value back.
/// </summary>
public class setvalue : ScriptStep {
    public string Target = string.Empty;
    public string Property = string.Empty;
    public string Value = string.Empty;
    private string OldValue = string.Empty;

    protected BindingReflectionOptions T;

    public override void Begin() {
        GameObject GO = Parent.GetObjectByName(Target);

        if (GO == null) {
            Finished();
            return;
        }

        T = BindingReflectionOptions.Get(GO, Property);
        if (T == null) {
            Finished();
            return;
        }
        OldValue = T.GetValue();
        T.SetValue(Value);
        Finished();
    }

    public override void Cleanup() {
        if (T != null) T.SetValue(OldValue);
    }
}

public class pause : ScriptStep {
    public string time = "1";
    private float EndTime;

    public override void Begin() {
        // Blocks the step sequence for a number of seconds parsed from time; "2.5" holds the next
        // step for 2.5 seconds.
        EndTime = Time.time + float.Parse(time);
        State = StepStyle.blocking;
    }

    public override void OnUpdate() {
        if (Time.time > EndTime) {
            Finished();
        }
    }
}

/// <summary>
/// Changes only the target's own active flag. A missing target is logged and the step still
/// finishes.
/// </summary>
public class enable : ScriptStep {
    public string Target;
    public string AndChildren;

    public override void Begin() {
        GameObject GO = Parent.GetObjectByName(Target);

        if (GO == null) {
            Debug.LogError("Could Not Find Target Object");
        } else {
            GO.active = true;
        }
        Finished();
    }
}

public class disable : ScriptStep {
    public string Target;
    public string AndChildren;

    public override void Begin() {
        GameObject GO = Parent.GetObjectByName(Target);

        if (GO == null) {
            Debug.LogError("Could Not Find Target Object");
        } else {
            GO.active = false;
        }
        Finished();
    }
}

/// <summary>
/// Blocking one-second fade of the shared FadeTo image up to full opacity. Colour "white" picks
/// white; any other value keeps black.
/// </summary>
internal class scriptfadeto : ScriptStep {
    private float Timing = -1;
    public string Colour = "black";
    private Color BaseColor = Color.black;

    public override void Begin() {
        State = StepStyle.blocking;
        Timing = Time.time;
        Parent.UI.FadeTo.gameObject.SetActive(true);
        if (Colour == "white") {
            BaseColor = Color.white;
        }
    }

    public override void OnUpdate() {
        // Elapsed seconds are used directly as alpha: 0.25s gives alpha 0.25, and the step ends
        // once alpha passes 1.
        float C = Time.time - Timing;
        Parent.UI.FadeTo.color = new Color(BaseColor.r, BaseColor.g, BaseColor.b, C);
        if (C > 1.0f) {
            Finished();
        }
    }

    public override void Cleanup() {
        Parent.UI.FadeTo.gameObject.SetActive(false);
        base.Cleanup();
    }
}

/// <summary>
/// Reverse of scriptfadeto. Alpha falls from 1 to 0 over one second, and the image is hidden when
/// the fade ends.
/// </summary>
internal class scriptfadefrom : ScriptStep {
    private float Timing = -1;
    public string Colour = "black";
    private Color BaseColor = Color.black;

    public override void Begin() {
        State = StepStyle.blocking;
        Timing = Time.time;
        Parent.UI.FadeTo.gameObject.SetActive(true);
        if (Colour == "white") {
            BaseColor = Color.white;
        }
    }

    public override void OnUpdate() {
        float C = Time.time - Timing;
        Parent.UI.FadeTo.color = new Color(BaseColor.r, BaseColor.g, BaseColor.b, 1.0f - C);
        if (C > 1.0f) {
            Parent.UI.FadeTo.gameObject.SetActive(false);
            Finished();
        }
    }

    public override void Cleanup() {
        Parent.UI.FadeTo.gameObject.SetActive(true);
        base.Cleanup();
    }
}
