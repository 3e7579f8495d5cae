// Stand-in for UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.EventSystems (uGUI event
// system): UIBehaviour, the pointer handler interfaces, PointerEventData, EventSystem, ExecuteEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        public int GetPersistentEventCount() => 0;
        public void RemoveAllListeners() => Limpar();
        internal abstract void Limpar();
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> m_ouvintes = new();

        private List<UnityAction> Ouvintes => m_ouvintes ??= new List<UnityAction>();
        public void AddListener(UnityAction call) => Ouvintes.Add(call);
        public void RemoveListener(UnityAction call) => Ouvintes.Remove(call);
        internal override void Limpar() => Ouvintes.Clear();
        public void Invoke()
        {
            foreach (UnityAction a in Ouvintes.ToArray()) a();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private List<UnityAction<T0>> m_ouvintes = new();

        private List<UnityAction<T0>> Ouvintes => m_ouvintes ??= new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => Ouvintes.Add(call);
        public void RemoveListener(UnityAction<T0> call) => Ouvintes.Remove(call);
        internal override void Limpar() => Ouvintes.Clear();
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in Ouvintes.ToArray()) a(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => !Vivo(this);
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public partial class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() => m_Used = true;
        public virtual void Reset() => m_Used = false;
    }

    public partial class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentInputModule = null; m_sistema = eventSystem; }
        private readonly EventSystem m_sistema;
        public BaseInputModule currentInputModule { get; }
        public GameObject selectedObject { get => m_sistema?.currentSelectedGameObject; set => m_sistema?.SetSelectedGameObject(value); }
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module { get; set; }
        public float distance;
        public int index;
        public int depth;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public bool isValid => gameObject != null;
        public void Clear() => this = default;
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public enum FramePressState { Pressed = 0, Released = 1, PressedAndReleased = 2, NotChanged = 3 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerClick { get; set; }
        public GameObject lastPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered { get; } = new();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.module?.eventCamera;
        public Camera pressEventCamera => pointerPressRaycast.module?.eventCamera;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
    }

    public abstract partial class BaseInputModule : UIBehaviour { }

    public partial class StandaloneInputModule : BaseInputModule { }

    public abstract partial class BaseRaycaster : UIBehaviour
    {
        public virtual Camera eventCamera => null;
    }

    public partial class EventSystem : UIBehaviour
    {
        private static EventSystem s_atual;
        private GameObject m_selecionado;

        public static EventSystem current
        {
            get => Vivo(s_atual) ? s_atual : null;
            set => s_atual = value;
        }

        public GameObject currentSelectedGameObject => m_selecionado;
        public GameObject firstSelectedGameObject { get; set; }
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public bool alreadySelecting => false;

        /// <summary>Stand-in only: the GameObject under the pointer, set by whoever stands in for the mouse.</summary>
        public static GameObject SobOPonteiro { get; set; }

        public bool IsPointerOverGameObject() => SobOPonteiro != null && SobOPonteiro.activeInHierarchy;
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_selecionado == selected) return;
            GameObject antigo = m_selecionado;
            m_selecionado = selected;
            if (antigo != null) ExecuteEvents.Execute<IDeselectHandler>(antigo, pointer, (h, d) => h.OnDeselect(d));
            if (selected != null) ExecuteEvents.Execute<ISelectHandler>(selected, pointer, (h, d) => h.OnSelect(d));
        }

        public void RaycastAll(PointerEventData eventDataCurrentPosition, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            if (SobOPonteiro != null) raycastResults.Add(new RaycastResult { gameObject = SobOPonteiro });
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (s_atual == null) s_atual = this;
        }

        protected override void OnDisable()
        {
            if (s_atual == this) s_atual = null;
            base.OnDisable();
        }
    }

    public static partial class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag((PointerEventData)d);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag((PointerEventData)d);
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, d) => h.OnScroll((PointerEventData)d);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

        private static bool Ouve<T>(Component c) => c is T && (c is not Behaviour b || b.isActiveAndEnabled);

        /// <summary>Calls the handler on every active, enabled component of the target that implements it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool algum = false;
            foreach (Component c in target.GetComponents<Component>())
            {
                if (!Ouve<T>(c)) continue;
                algum = true;
                try { functor((T)(object)c, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return algum;
        }

        /// <summary>Sends the event to the first GameObject up from the target that handles it; returns that GameObject.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return false;
            foreach (Component c in go.GetComponents<Component>())
                if (Ouve<T>(c)) return true;
            return false;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}
