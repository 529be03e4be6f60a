/*
 * Clicking this object's Button passes PropertyName, Code, Format and ARDIID to PinList.AddPin.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinThis : MonoBehaviour
{
    public string PropertyName;
    public string Code;
    public string Format;
    public string ARDIID;

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(Pin);
    }

    public void Pin()
    {
        PinList.AddPin(PropertyName, Code, Format, ARDIID);
    }
}
