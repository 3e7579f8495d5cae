// Stand-in for UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.EventSystems (uGUI event
// system): UIBehaviour, the pointer handler interfaces, PointerEventData, EventSystem, ExecuteEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract partial class UnityEventBase
    {
        public void RemoveAllListeners() => Limpar();
        internal abstract void Limpar();
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> m_ouvintes = new();

        private List<UnityAction> Ouvintes => m_ouvintes ??= new List<UnityAction>();
        public void AddListener(UnityAction call) => Ouvintes.Add(call);
        internal override void Limpar() => Ouvintes.Clear();
        public void Invoke()
        {
            // Only listeners added through AddListener are called. Unity's UnityEvent.Invoke also
            // calls the persistent listeners set up in the Inspector.
            foreach (UnityAction a in Ouvintes.ToArray()) a();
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
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public partial class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() => m_Used = false;
    }

    public partial class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { currentInputModule = null; m_sistema = eventSystem; }
        private readonly EventSystem m_sistema;
        /// <summary>
        /// This property is always null here. Unity returns the current input module of the event
        /// system the data was created with.
        /// </summary>
        public BaseInputModule currentInputModule { get; }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerClick { get; set; }
        public int clickCount { get; set; }
        public InputButton button { get; set; }
    }

    public abstract partial class BaseInputModule : UIBehaviour { }

    public partial class EventSystem : UIBehaviour
    {
        private static EventSystem s_atual;

        public static EventSystem current
        {
            get => Vivo(s_atual) ? s_atual : null;
            set => s_atual = value;
        }

        /// <summary>Stand-in only: the GameObject under the pointer, set by whoever stands in for the mouse.</summary>
        public static GameObject SobOPonteiro { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (s_atual == null) s_atual = this;
        }

        protected override void OnDisable()
        {
            // When the current system is disabled, current becomes null here even if another
            // EventSystem is still enabled. Unity falls back to the next enabled one.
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
