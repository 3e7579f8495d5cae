// Stand-in for UnityEngine (the Unity engine): Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour, Instantiate/Destroy and the component life cycle (Awake/OnEnable/OnDisable/OnDestroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public enum Space { World = 0, Self = 1 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed partial class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed partial class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public partial class Object
    {
        private static int s_proximoId;
        [NonSerialized] private readonly int m_instanceId = ++s_proximoId;
        [NonSerialized] internal bool m_destruido;
        [NonSerialized] internal bool m_naoDestruirAoCarregar;
        [NonSerialized] private string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        public override int GetHashCode() => m_instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Vivo(this);
        public override string ToString() => $"{name} ({GetType().FullName})";

        internal static bool Vivo(Object o) => o is not null && !o.m_destruido;

        public static implicit operator bool(Object exists) => Vivo(exists);
        public static bool operator ==(Object x, Object y)
        {
            bool xn = !Vivo(x), yn = !Vivo(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Vivo(obj)) return;
            Ciclo.AgendarDestruicao(obj, Time.time + Mathf.Max(0f, t));
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so assets are destroyed like any other
        /// object, whereas Unity refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Ciclo.DestruirAgora(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            if (target is Component c) c.gameObject.transform.root.gameObject.m_naoDestruirAoCarregar = true;
            else if (target is GameObject g) g.transform.root.gameObject.m_naoDestruirAoCarregar = true;
            else if (target != null) target.m_naoDestruirAoCarregar = true;
        }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Clonagem.Clonar(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clonagem.Clonar(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clonagem.Clonar(original, null, true, position, rotation);

        // ---- Find ----
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Ciclo.Procurar(typeof(T), includeInactive).Cast<T>().ToArray();
    }

    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> s_todos = new();

        [NonSerialized] internal readonly List<Component> m_componentes = new();
        [NonSerialized] internal Transform m_transform;
        [NonSerialized] internal bool m_ativo = true;
        [NonSerialized] private string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_componentes.Add(m_transform);
            s_todos.Add(this);
            if (components != null)
                foreach (Type t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, bool rect, bool registrar)
        {
            this.name = name;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_componentes.Add(m_transform);
            if (registrar) s_todos.Add(this);
        }

        public Transform transform => m_transform;
        public int layer { get; set; }
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        public bool activeSelf => m_ativo;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_ativo) return false;
                return !m_destruido;
            }
        }
        public bool CompareTag(string tag) => m_tag == tag;

        public void SetActive(bool value)
        {
            if (m_ativo == value) return;
            bool antes = activeInHierarchy;
            m_ativo = value;
            bool depois = activeInHierarchy;
            if (antes != depois) Ciclo.MudouAtivacao(this, depois);
        }

        // ---- Components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            // A destroyed GameObject throws InvalidOperationException in this stub, whereas Unity
            // raises MissingReferenceException when a destroyed object is used.
            if (m_destruido) throw new InvalidOperationException("GameObject was destroyed");
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && m_transform is not RectTransform) TrocarTransform(new RectTransform());
                return m_transform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            Component c = (Component)Ciclo.Criar(componentType);
            c.m_gameObject = this;
            m_componentes.Add(c);
            if (activeInHierarchy) Ciclo.Despertar(c);
            return c;
        }

        internal void TrocarTransform(Transform novo)
        {
            Transform velho = m_transform;
            novo.m_gameObject = this;
            novo.CopiarLocal(velho);
            novo.m_parent = velho.m_parent;
            if (velho.m_parent != null)
            {
                int i = velho.m_parent.m_filhos.IndexOf(velho);
                velho.m_parent.m_filhos[i] = novo;
            }
            novo.m_filhos.AddRange(velho.m_filhos);
            foreach (Transform f in novo.m_filhos) f.m_parent = novo;
            velho.m_filhos.Clear();
            velho.m_parent = null;
            velho.m_destruido = true;
            m_componentes[m_componentes.IndexOf(velho)] = novo;
            m_transform = novo;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_componentes)
                if (!c.m_destruido && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component is Object o ? o : component != null;
        }
        public T[] GetComponents<T>() => Componentes(typeof(T)).Cast<T>().ToArray();
        internal IEnumerable<Component> Componentes(Type type)
        {
            foreach (Component c in m_componentes.ToArray())
                if (!c.m_destruido && type.IsInstanceOfType(c)) yield return c;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Ciclo.NosFilhos(this, type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Ciclo.NosFilhos(this, typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive) => Ciclo.NosPais(this, type, includeInactive).FirstOrDefault();
    }

    public partial class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public override string name { get => m_gameObject != null ? m_gameObject.name : base.name; set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
        /// <summary>
        /// Any string is compared as it is, so a tag that was never defined just gives false here,
        /// whereas Unity also reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_gameObject.GetComponentsInChildren(includeInactive, result);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
    }

    public partial class Behaviour : Component
    {
        [NonSerialized] internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_gameObject != null && m_gameObject.activeInHierarchy && m_acordado && !m_destruido)
                {
                    if (value) Ciclo.Chamar(this, "OnEnable");
                    else Ciclo.Chamar(this, "OnDisable");
                }
            }
        }
        public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;

        [NonSerialized] internal bool m_acordado;
        [NonSerialized] internal bool m_iniciado;
    }

    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Corrotinas.Iniciar(this, routine);
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject o = (ScriptableObject)Ciclo.Criar(type);
            Ciclo.Chamar(o, "Awake");
            Ciclo.Chamar(o, "OnEnable");
            return o;
        }
    }

    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> m_filhos = new();
        [NonSerialized] internal Vector3 m_localPosition;
        [NonSerialized] internal Quaternion m_localRotation = Quaternion.identity;
        [NonSerialized] internal Vector3 m_localScale = Vector3.one;

        internal virtual void CopiarLocal(Transform de)
        {
            m_localPosition = de.m_localPosition;
            m_localRotation = de.m_localRotation;
            m_localScale = de.m_localScale;
        }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_filhos.Count;
        public bool hasChanged { get; set; }

        public Transform GetChild(int index) => m_filhos[index];
        public IEnumerator GetEnumerator() => m_filhos.ToArray().GetEnumerator();
        public int GetSiblingIndex() => m_parent != null ? m_parent.m_filhos.IndexOf(this) : Math.Max(0, Raizes().IndexOf(this));
        public void SetSiblingIndex(int index)
        {
            // A root Transform keeps its place in this stub, whereas Unity reorders root objects
            // within their scene.
            if (m_parent == null) return;
            List<Transform> l = m_parent.m_filhos;
            l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        private static List<Transform> Raizes() => GameObject.s_todos.Where(g => g.m_transform.m_parent == null).Select(g => g.m_transform).ToList();

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent is not null && parent.m_destruido) parent = null;
            if (ReferenceEquals(parent, m_parent)) return;
            for (Transform t = parent; t != null; t = t.m_parent)
                if (ReferenceEquals(t, this)) throw new InvalidOperationException("SetParent would create a cycle");
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 escala = lossyScale;
            bool antes = m_gameObject.activeInHierarchy;
            m_parent?.m_filhos.Remove(this);
            m_parent = parent;
            parent?.m_filhos.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 pe = parent != null ? parent.lossyScale : Vector3.one;
                m_localScale = new Vector3(pe.x != 0 ? escala.x / pe.x : escala.x, pe.y != 0 ? escala.y / pe.y : escala.y, pe.z != 0 ? escala.z / pe.z : escala.z);
            }
            bool depois = m_gameObject.activeInHierarchy;
            if (antes != depois) Ciclo.MudouAtivacao(m_gameObject, depois);
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform atual = this;
            foreach (string parte in n.Split('/'))
            {
                if (parte.Length == 0) continue;
                Transform achado = null;
                foreach (Transform f in atual.m_filhos)
                    if (f.m_gameObject.name == parte) { achado = f; break; }
                if (achado == null) return null;
                atual = achado;
            }
            return atual;
        }

        // ---- Local and world placement ----
        public virtual Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get => m_localRotation; set { m_localRotation = Quaternion.Normalize(value); hasChanged = true; } }
        public Vector3 localScale { get => m_localScale; set { m_localScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            Vector3 r = Quaternion.Inverse(m_localRotation) * (q - localPosition);
            return Dividir(r, m_localScale);
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        private static Vector3 Dividir(Vector3 a, Vector3 b) => new(b.x != 0 ? a.x / b.x : 0f, b.y != 0 ? a.y / b.y : 0f, b.z != 0 ? a.z / b.z : 0f);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
    }
}
