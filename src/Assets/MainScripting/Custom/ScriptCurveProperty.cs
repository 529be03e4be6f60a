/*
 * Script step that starts a curve animation on the Target property when it begins and finishes
 * once the curve reports Finished.
 */
using UnityEngine;

public class scriptcurveproperty : ScriptStep
{
    public string Target;
    public string Curve;
    public string Offset = "0";

    private PropertyAnimationManager.Curve Cv;

    public override void Begin()
    {
        base.Begin();

        // Reuses the animation manager on the core object, adding one the first time.
        PropertyAnimationManager Pam = DataCore.GetCore().GetComponent<PropertyAnimationManager>();

        if (Pam == null)
        {
            Pam = DataCore.GetCore().AddComponent<PropertyAnimationManager>();
        }

        // Offset must parse as a float; a malformed value throws here.
        float Off = float.Parse(Offset);

        Cv = Pam.AddCurve(Target, Curve, Off);

        // An unknown property name yields no curve, so the step ends immediately.
        if (Cv == null)
        {
            Finished();
        }
    }

    public override void OnUpdate()
    {
        if (Cv.Finished)
        {
            Finished();
        }
    }
}
