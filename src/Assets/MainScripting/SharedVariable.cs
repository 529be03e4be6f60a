/*
 * Shared property with display metadata: a Format string, a Minimum to Maximum range read by the
 * analog responses, and a Visible flag. AsString renders Value with the format.
 */
using UnityEngine;

public class SharedVariable : SharedProperty
{
    public string Format;
    public float Minimum;
    public float Maximum;

    public bool Visible = true;

    public string AsString()
    {
        if (this.Format == null || this.Format == string.Empty)
        {
            return Value;
        }

        // Before matching, a numeric Value is rewritten in its parsed form, e.g. "1.0" becomes
        // "1", so it can match "|1=On|0=Off"; this changes Value without notifying.
        if (this.Format[0] == '|')
        {
            try
            {
                string Rv = float.Parse(Value).ToString();
                Value = Rv;
            }
            catch
            {
            }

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

        // Passing the parsed float lets numeric format specifiers apply, e.g. "{0:F1} V" with
        // "3.14" gives "3.1 V"; non-numeric text is inserted as is.
        try
        {
            float I = float.Parse(Value);
            return string.Format(this.Format, I);
        }
        catch
        {
            return string.Format(this.Format, this.Value);
        }
    }
}
