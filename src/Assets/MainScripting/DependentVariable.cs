/*
 * Mirrors another shared variable named by Parent. It asks InteractionSystem.Depend for the
 * parent, passing itself as the user, first in Start and then each frame until the parent is
 * found. PropertyUpdated copies the parent's Format, Minimum, Maximum and Value, and OnDestroy
 * unsubscribes from the parent. Trace maps a property name to its parent's name, and AsString
 * renders the mirrored value.
 */
using UnityEngine;
using System;

public class DependentVariable : SharedVariable, ISharedPropertyUser
{
	public string Parent;
    private SharedVariable ParVar;

    /// <summary>
    /// Returns the parent name when Real names a DependentVariable, otherwise Real itself; a failed
    /// cast to DependentVariable is swallowed by the catch.
    /// </summary>
    public static string Trace(string Real)
    {
        try
        {
            SharedProperty Root = InteractionSystem.GetProp(Real);
            DependentVariable DepVar = (DependentVariable)Root;
            if (DepVar != null)
            {
                return DepVar.Parent;
            }
        }
        catch
        {

        }
        return Real;
    }

    /// <summary>
    /// Retries the lookup each frame until the parent exists, then syncs once.
    /// </summary>
    void Update()
    {
        if (ParVar == null)
        {
            ParVar = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, Parent);
            if (ParVar != null)
            {
                PropertyUpdated();
            }
        }
    }

    /// <summary>
    /// Stops the parent from notifying this component after it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (ParVar != null)
        {
	        ParVar.Unsubscribe (this);
        }
    }

    // Use this for initialization
	void Start ()
    {
        // First attempt; Update keeps trying if the parent isn't available yet.
        ParVar = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, Parent);
        if (ParVar != null)
        {
            PropertyUpdated();
        }
    }

    /// <summary>
    /// Hides SharedVariable.AsString rather than overriding it, so a caller holding a
    /// SharedVariable reference gets the base version. Numeric values are rounded to whole-number
    /// text before formatting, e.g. Value "3.6" with Format "{0} rpm" gives "4 rpm".
    /// </summary>
    public string AsString()
    {
        if (this.Format == null || this.Format == string.Empty)
        {
            return Value;
        }

        // Formats such as "|a=b|c=d" map an exact Value to a label; no match gives "Unknown".
        if (this.Format[0] == '|')
        {
            string[] Bits = this.Format.Split('|');
            for (int A = 1; A < Bits.Length; A++)
            {
                string[] Options = Bits[A].Split('=');
                if (Options.Length > 1)
                {
                    if (this.Value == Options[0])
                    {
                        return Options[1];
                    }
                }
            }
            return "Unknown";
        }

        try
        {
            float I = float.Parse(Value);
            return string.Format(this.Format, string.Format("{0:0}", I));
        }
        catch
        {
            return string.Format(this.Format, this.Value);
        }
        
    }
	
    public void PropertyUpdated ()
    {
        // Metadata is copied before Set so readers notified by Set already see the parent's format
        // and range.
        Format = ParVar.Format;
        Minimum = ParVar.Minimum;
        Maximum = ParVar.Maximum;

        Set(ParVar.Value, true);
    }
}
