using UnityEngine;
using UnityEngine.UI;

// A pin button beside a live value: a click pins the value to the PinList.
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
