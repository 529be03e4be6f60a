/*
 * When Tab is pressed, moves the UI selection to the element reached by the current selectable's
 * downward navigation. If that element is an InputField, a simulated pointer click is sent first
 * so its text caret appears. Nothing happens when nothing is selected or nothing lies below.
 */
using UnityEngine.UI; // Required when Using UI elements.
using UnityEngine;
using UnityEngine.EventSystems;

public class TabToNextField : MonoBehaviour
{
    EventSystem system;

    void Start()
    {
        system = EventSystem.current;

    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Debug.Log("Got Tab!");
            if (system.currentSelectedGameObject == null)
                return;
            Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

            if (next != null)
            {

                InputField inputfield = next.GetComponent<InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));  //if it's an input field, also set the text caret

                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }
        }
    }
}
