// Stand-in for Unity's engine: the EventSystem that tracks the selected UI object and the pointer events.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        static EventSystem currentSystem;
        public static EventSystem current { get { return currentSystem; } set { currentSystem = value; } }
        public GameObject currentSelectedGameObject { get; private set; }
        // Whether the pointer is over a UI element: input state, set by a test.
        public bool pointerOverUI;
        void OnEnable() { currentSystem = this; }
        public bool IsPointerOverGameObject() { return pointerOverUI; }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { currentSelectedGameObject = selected; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
    }
}
