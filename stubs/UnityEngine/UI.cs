// Stand-in for the game engine's UI and event system (UnityEngine.UI, UnityEngine.EventSystems):
// the components keep the state the game sets and reads; nothing is drawn, so a UI ray cast finds
// nothing and the host presses buttons by calling the game's handlers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder;
        public float scaleFactor = 1f;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        static EventSystem shared;
        public static EventSystem current => shared ?? (shared = new EventSystem());
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult { }
}
