/*
 * Animates numeric shared properties along piecewise-linear keyframe curves. AddCurve parses a
 * definition of colon-separated "time=value" pairs into points at absolute game times, shifted by
 * the time of the call plus an offset, and appends the curve to Curves. Update then walks the
 * curves each frame. It skips curves whose first point is still ahead, sets up the first segment
 * when a curve activates, steps to the next point when a segment's end time passes, and writes the
 * linearly interpolated value through SetNumeric. A curve that passes its last point gets its
 * final value written, is flagged Finished and is removed after the loop.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropertyAnimationManager : MonoBehaviour
{
    /// <summary>
    /// Active curves; finished entries are removed by index at the end of Update.
    /// </summary>
    public List <Curve> Curves = new List<Curve>();

    // Use this for initialization
    void Start()
    {
    }

    public class CurvePoint
    {
        public float Time;
        public float Value;
    }

    public class Curve
    {
        /// <summary>
        /// Points in parse order with absolute times; Update reads them by index and expects at
        /// least two.
        /// </summary>
        public List<CurvePoint> Point;
        public SharedProperty Prop;
        /// <summary>
        /// Stays -1 until Update first activates the curve; after that it is the index of the point
        /// that ends the current segment.
        /// </summary>
        public int LastIndex = -1;

        /// <summary>
        /// This and AnimatingToValue are checked for NaN when the curve activates: a NaN here makes
        /// Update take the property's current value instead of the point's value.
        /// </summary>
        public float AnimatingFromValue;
        public float AnimatingFromTime;

        public float AnimatingToValue;
        public float AnimatingToTime;

        /// <summary>
        /// Length of the current segment in seconds, the divisor for the interpolation fraction.
        /// </summary>
        public float AnimationSpan;

        /// <summary>
        /// Set once the last point has been reached and its value written; scriptcurveproperty
        /// polls it to end its step.
        /// </summary>
        public bool Finished = false;
    }

    /// <summary>
    /// Looks the property up by name and returns null when it isn't found, so callers must check
    /// the result.
    /// </summary>
    public Curve AddCurve(string PropName, string CurveDef, float Offset = 0.0f)
    {
        SharedProperty P = InteractionSystem.GetProp(PropName);

        if (P != null)
        {
            return AddCurve(P, CurveDef, Offset);
        }

        return null;
    }

    public Curve AddCurve(SharedProperty P, string CurveDef, float Offset = 0.0f)
    {
        Curve C = new Curve();

        // Definition times are relative; each point is stored at its time plus this moment plus
        // Offset.
        float Tstart = Time.time;

        C.Prop = P;

        // Example: "0=*:2=10" called at time 5 with the property at 3 gives points (5,3), (5,3)
        // and (7,10). The first comes from the block below, then one point is added per element.
        string[] Bits = CurveDef.Split(':');

        foreach (string I in Bits)
        {
            string[] Elements = I.Split('=');

            CurvePoint Cp = new CurvePoint();
            // A malformed time throws out of AddCurve before the curve is added to Curves, and a
            // missing '=' makes Elements[1] throw the same way.
            float Ts = float.Parse(Elements[0]);

            // "*" keeps the property's current value; a value that does not parse becomes 0.
            float Val = P.AsFloat;

            if (Elements[1] != "*")
            {
                try
                {
                    Val = float.Parse(Elements[1]);
                }
                catch
                {
                    Val = 0.0f;
                }
            }

            // This runs only for the first element, and only once game time is above zero. It
            // inserts a point at the start time holding the first value, so a later first time
            // produces a hold segment and a single-element definition still has the two points
            // Update reads.
            if (C.Point == null && Tstart > 0)
            {
                CurvePoint Cpn = new CurvePoint();
                Cpn.Time = Tstart + Offset;
                Cpn.Value = Val;

                if (C.Point == null)
                {
                    C.Point = new List<CurvePoint>();
                }

                C.Point.Add(Cpn);
            }

            Cp.Time = Ts + Tstart + Offset;
            Cp.Value = Val;

            if (C.Point == null)
            {
                C.Point = new List<CurvePoint>();
            }

            C.Point.Add(Cp);
        }

        // Returned to the caller so it can poll Finished.
        Curves.Add(C);

        return C;
    }

    void Update()
    {
        // Indices are collected because Curves can't be changed inside the foreach; they are
        // removed back to front afterwards so earlier indices stay valid.
        List<int> Removals = new List<int>();

        float time = Time.time;

        int Index = -1;

        foreach (Curve C in Curves)
        {
            Index++;

            // Not yet activated and its first point is still in the future.
            if (C.LastIndex == -1 && C.Point[0].Time > time)
            {
                continue;
            }

            if (C.LastIndex == -1)
            {
                Debug.Log("Initialising Animation Curve: " + C.Prop.gameObject.name + "." + C.Prop.Name);
                C.LastIndex = 0;

                if (C.Point[0].Time <= time)
                {
                    C.AnimatingFromTime = C.Point[0].Time;
                    if (float.IsNaN(C.AnimatingFromValue))
                    {
                        C.AnimatingFromValue = C.Prop.AsFloat;
                    }
                    else
                    {
                        C.AnimatingFromValue = C.Point[0].Value;
                    }

                    C.AnimatingToTime = C.Point[1].Time;

                    if (float.IsNaN(C.AnimatingToValue))
                    {
                        C.AnimatingToValue = C.Prop.AsFloat;
                    }
                    else
                    {
                        C.AnimatingToValue = C.Point[1].Value;
                    }

                    C.AnimationSpan = C.AnimatingToTime - C.AnimatingFromTime;

                    // LastIndex is now 1, the end point of the first segment.
                    C.LastIndex++;
                }
            }

            // Advances at most one point per frame; if several short segments pass within one
            // frame, the curve catches up over the following frames.
            if (time > C.AnimatingToTime)
            {
                // Final point passed: the target value is written exactly rather than
                // interpolated.
                if (C.LastIndex == C.Point.Count - 1)
                {
                    Removals.Add(Index);

                    C.Prop.SetNumeric(C.AnimatingToValue, true);

                    C.Finished = true;
                    Debug.Log("Scrapping Animation Curve: " + C.Prop.gameObject.name + "." + C.Prop.Name);
                    continue;
                }

                C.AnimatingFromTime = C.AnimatingToTime;
                C.AnimatingFromValue = C.AnimatingToValue;
                C.LastIndex++;

                C.AnimatingToValue = C.Point[C.LastIndex].Value;
                C.AnimatingToTime = C.Point[C.LastIndex].Time;
                C.AnimationSpan = C.AnimatingToTime - C.AnimatingFromTime;
                // Writes the new segment's start value so the property lands on each keyframe even
                // if the frame overshot it.
                C.Prop.SetNumeric(C.AnimatingFromValue, true);

            }

            // Equal endpoints need no write; this also covers zero-length segments such as the
            // duplicate start point AddCurve inserts.
            if (C.AnimatingFromValue != C.AnimatingToValue)
            {
                // Example: segment (5,3) to (7,10) at time 6 gives T = 0.5 and writes 6.5;
                // Mathf.Lerp clamps T to 0..1.
                float T = (time - C.AnimatingFromTime) / C.AnimationSpan;

                C.Prop.SetNumeric(Mathf.Lerp(C.AnimatingFromValue, C.AnimatingToValue, T), true);

            }

        }

        for (int I = Removals.Count - 1; I >= 0; I--)
        {
            Curves.RemoveAt(Removals[I]);
        }

    }
}
