// Stand-in for UnityEngine (the Unity engine): the player loop. Motor (stand-in only) runs frames;
// Ciclo keeps the life cycle (Awake/OnEnable/Start/OnDisable/OnDestroy, destroy at end of frame),
// Clonagem does Instantiate, Corrotinas runs coroutines and Invoke; Time and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Stand-in only: the engine's frame loop.</summary>
    public static partial class Motor
    {
        /// <summary>Runs one frame: Start, FixedUpdate, Update, LateUpdate, coroutines, pending Destroys, end of the Input frame.</summary>
        public static void Quadro(float dt = 1f / 30f)
        {
            Time.Avancar(dt);
            Input.IniciarQuadro();
            MonoBehaviour[] todos = Ciclo.Comportamentos();
            foreach (MonoBehaviour mb in todos)
            {
                if (!mb.m_iniciado && Ciclo.Rodando(mb))
                {
                    mb.m_iniciado = true;
                    Ciclo.Chamar(mb, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, whatever dt is. Unity runs it zero or
            // more times per frame, on its own fixed timestep.
            Fase(todos, "FixedUpdate");
            Fase(todos, "Update");
            Fase(todos, "LateUpdate");
            UI.Graphic.ReconstruirSujos();
            // Coroutines that yield null or WaitForSeconds resume here, after LateUpdate. Unity
            // resumes them after Update and before LateUpdate.
            Corrotinas.Rodar();
            Ciclo.ProcessarDestruicoes();
            Input.FimDoQuadro();
        }

        private static void Fase(MonoBehaviour[] todos, string metodo)
        {
            foreach (MonoBehaviour mb in todos)
                if (mb.m_iniciado && Ciclo.Rodando(mb)) Ciclo.Chamar(mb, metodo);
        }

        /// <summary>Runs frames of <paramref name="dt"/> seconds for <paramref name="segundos"/> seconds.</summary>
        public static void Rodar(float segundos, float dt = 1f / 30f)
        {
            int n = Math.Max(1, (int)Math.Ceiling(segundos / dt - 1e-4));
            for (int i = 0; i < n; i++) Quadro(dt);
        }
    }

    public static partial class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = 1f / 30f;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; } = 1f / 30f;
        /// <summary>FixedUpdate runs once per frame here, so this is set to the frame's scaled step.</summary>
        public static float fixedDeltaTime { get; set; } = 1f / 30f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Avancar(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            // fixedDeltaTime is overwritten every frame, so a value a script assigns lasts only
            // until the next frame. In Unity it keeps the assigned value.
            fixedDeltaTime = deltaTime;
        }
    }

    public partial class YieldInstruction { }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal Corrotinas.Rotina m_rotina;
        internal Coroutine(Corrotinas.Rotina r) { m_rotina = r; }
    }

    internal static class Ciclo
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_metodos = new();
        private static readonly List<(Object obj, float quando)> s_destruir = new();

        internal static Object Criar(Type t)
        {
            if (t.IsAbstract) throw new ArgumentException($"Cannot create an instance of abstract type {t}");
            ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (c != null)
            {
                try { return (Object)c.Invoke(null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            return (Object)RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static MethodInfo Metodo(Type t, string nome, int parametros = 0)
        {
            if (s_metodos.TryGetValue((t, nome, parametros), out MethodInfo m)) return m;
            m = null;
            for (Type b = t; b != null && b != typeof(MonoBehaviour) && b != typeof(Behaviour) && b != typeof(Component) && b != typeof(Object) && b != typeof(ScriptableObject); b = b.BaseType)
            {
                m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == nome && x.GetParameters().Length == parametros && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            s_metodos[(t, nome, parametros)] = m;
            return m;
        }

        internal static void Chamar(Object o, string nome)
        {
            MethodInfo m = Metodo(o.GetType(), nome);
            if (m == null) return;
            object r = Invocar(o, m, null);
            if (r is IEnumerator e && o is MonoBehaviour mb && Object.Vivo(mb)) mb.StartCoroutine(e);
        }

        internal static object Invocar(object o, MethodInfo m, object[] args)
        {
            try { return m.Invoke(o, args); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static bool Rodando(MonoBehaviour mb) => !mb.m_destruido && mb.m_enabled && mb.m_acordado && mb.m_gameObject != null && mb.m_gameObject.activeInHierarchy;

        internal static MonoBehaviour[] Comportamentos()
        {
            List<MonoBehaviour> l = new();
            foreach (GameObject g in GameObject.s_todos.ToArray())
                if (!g.m_destruido)
                    foreach (Component c in g.m_componentes)
                        if (c is MonoBehaviour mb && !mb.m_destruido) l.Add(mb);
            return l.ToArray();
        }

        internal static void Despertar(Component c)
        {
            if (c is not Behaviour b || b.m_acordado || b.m_destruido) return;
            b.m_acordado = true;
            Chamar(b, "Awake");
            if (!b.m_destruido && b.m_enabled && b.m_gameObject.activeInHierarchy) Chamar(b, "OnEnable");
        }

        private static void Subarvore(GameObject g, List<GameObject> l, bool soAtivos)
        {
            l.Add(g);
            foreach (Transform f in g.m_transform.m_filhos.ToArray())
                if (!soAtivos || f.m_gameObject.m_ativo) Subarvore(f.m_gameObject, l, soAtivos);
        }

        internal static void MudouAtivacao(GameObject g, bool ativo)
        {
            List<GameObject> l = new();
            Subarvore(g, l, true);
            foreach (GameObject o in l)
            {
                foreach (Component c in o.m_componentes.ToArray())
                {
                    if (c.m_destruido || c is not Behaviour b) continue;
                    if (ativo)
                    {
                        if (!o.activeInHierarchy) break;
                        if (!b.m_acordado) Despertar(b);
                        else if (b.m_enabled) Chamar(b, "OnEnable");
                    }
                    else if (b.m_acordado && b.m_enabled)
                    {
                        Chamar(b, "OnDisable");
                    }
                }
                if (!ativo)
                    foreach (Component c in o.m_componentes)
                        if (c is MonoBehaviour mb) Corrotinas.PararTodas(mb);
            }
        }

        internal static void AgendarDestruicao(Object o, float quando) => s_destruir.Add((o, quando));

        internal static void ProcessarDestruicoes()
        {
            var agora = s_destruir.Where(x => x.quando <= Time.time + 1e-5f).ToList();
            s_destruir.RemoveAll(x => x.quando <= Time.time + 1e-5f);
            foreach (var (obj, _) in agora) DestruirAgora(obj);
        }

        internal static void DestruirAgora(Object o)
        {
            if (!Object.Vivo(o)) return;
            switch (o)
            {
                case GameObject g:
                    DestruirGameObject(g);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'.");
                    break;
                case Component c:
                    if (c is Behaviour b)
                    {
                        if (b.m_acordado && b.m_enabled && b.m_gameObject.activeInHierarchy) Chamar(b, "OnDisable");
                        if (b.m_acordado) Chamar(b, "OnDestroy");
                    }
                    if (c is MonoBehaviour mb) { Corrotinas.PararTodas(mb); Corrotinas.Cancelar(mb, null); }
                    c.m_destruido = true;
                    c.m_gameObject?.m_componentes.Remove(c);
                    break;
                default:
                    if (o is ScriptableObject) Chamar(o, "OnDestroy");
                    o.m_destruido = true;
                    break;
            }
        }

        private static void DestruirGameObject(GameObject g)
        {
            List<GameObject> l = new();
            Subarvore(g, l, false);
            if (g.activeInHierarchy)
            {
                List<GameObject> ativos = new();
                Subarvore(g, ativos, true);
                foreach (GameObject o in ativos)
                    foreach (Component c in o.m_componentes.ToArray())
                        if (c is Behaviour b && !b.m_destruido && b.m_acordado && b.m_enabled) Chamar(b, "OnDisable");
            }
            foreach (GameObject o in l)
                foreach (Component c in o.m_componentes.ToArray())
                    if (c is Behaviour b && !b.m_destruido && b.m_acordado) Chamar(b, "OnDestroy");
            g.m_transform.m_parent?.m_filhos.Remove(g.m_transform);
            g.m_transform.m_parent = null;
            foreach (GameObject o in l)
            {
                foreach (Component c in o.m_componentes)
                {
                    if (c is MonoBehaviour mb) { Corrotinas.PararTodas(mb); Corrotinas.Cancelar(mb, null); }
                    c.m_destruido = true;
                }
                o.m_destruido = true;
                GameObject.s_todos.Remove(o);
            }
        }

        internal static IEnumerable<Object> Procurar(Type t, bool inativos)
        {
            foreach (GameObject g in GameObject.s_todos.ToArray())
            {
                if (g.m_destruido || (!inativos && !g.activeInHierarchy)) continue;
                if (t.IsInstanceOfType(g)) { yield return g; continue; }
                foreach (Component c in g.m_componentes.ToArray())
                    if (!c.m_destruido && t.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static IEnumerable<Component> NosFilhos(GameObject g, Type t, bool inativos)
        {
            if (!inativos && !g.activeInHierarchy) yield break;
            foreach (Component c in g.m_componentes.ToArray())
                if (!c.m_destruido && t.IsInstanceOfType(c)) yield return c;
            foreach (Transform f in g.m_transform.m_filhos.ToArray())
            {
                if (!inativos && !f.m_gameObject.m_ativo) continue;
                foreach (Component c in NosFilhos(f.m_gameObject, t, inativos)) yield return c;
            }
        }

        internal static IEnumerable<Component> NosPais(GameObject g, Type t, bool inativos)
        {
            for (Transform p = g.m_transform; p != null; p = p.m_parent)
            {
                if (!inativos && !p.m_gameObject.activeInHierarchy) continue;
                foreach (Component c in p.m_gameObject.m_componentes.ToArray())
                    if (!c.m_destruido && t.IsInstanceOfType(c)) yield return c;
            }
        }
    }

    internal static class Clonagem
    {
        internal static Object Clonar(Object original, Transform pai, bool noMundo, Vector3? posicao, Quaternion? rotacao)
        {
            if (!Object.Vivo(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (pai is not null && pai.m_destruido) pai = null;
            if (original is GameObject g) return ClonarHierarquia(g, pai, noMundo, posicao, rotacao, out _);
            if (original is Component c)
            {
                ClonarHierarquia(c.gameObject, pai, noMundo, posicao, rotacao, out Dictionary<Object, Object> mapa);
                return (Object)mapa[c];
            }
            Object novo = Ciclo.Criar(original.GetType());
            CopiarCampos(original, novo, new Dictionary<Object, Object> { [original] = novo });
            novo.name = original.name + "(Clone)";
            novo.hideFlags = original.hideFlags;
            if (novo is ScriptableObject) { Ciclo.Chamar(novo, "Awake"); Ciclo.Chamar(novo, "OnEnable"); }
            return novo;
        }

        private static GameObject ClonarHierarquia(GameObject g, Transform pai, bool noMundo, Vector3? posicao, Quaternion? rotacao, out Dictionary<Object, Object> mapa)
        {
            mapa = new Dictionary<Object, Object>();
            List<(Component de, Component para)> pares = new();
            List<GameObject> novos = new();
            GameObject raiz = CriarObjeto(g, null, mapa, pares, novos);
            raiz.name = g.name + "(Clone)";
            foreach (var (de, para) in pares) CopiarCampos(de, para, mapa);

            Transform t = raiz.m_transform;
            if (posicao.HasValue)
            {
                if (pai != null) { t.m_parent = pai; pai.m_filhos.Add(t); }
                t.position = posicao.Value;
                t.rotation = rotacao ?? Quaternion.identity;
            }
            else if (pai != null)
            {
                t.m_parent = pai;
                pai.m_filhos.Add(t);
                if (noMundo)
                {
                    t.position = g.transform.position;
                    t.rotation = g.transform.rotation;
                }
            }
            else
            {
                t.position = g.transform.position;
                t.rotation = g.transform.rotation;
            }
            GameObject.s_todos.AddRange(novos);
            foreach (GameObject o in novos)
            {
                if (o.m_destruido || !o.activeInHierarchy) continue;
                foreach (Component c in o.m_componentes.ToArray())
                {
                    if (!o.activeInHierarchy) break;
                    Ciclo.Despertar(c);
                }
            }
            return raiz;
        }

        private static GameObject CriarObjeto(GameObject de, Transform pai, Dictionary<Object, Object> mapa, List<(Component, Component)> pares, List<GameObject> novos)
        {
            GameObject g = new(de.name, de.m_transform is RectTransform, false);
            g.layer = de.layer;
            g.tag = de.tag;
            g.hideFlags = de.hideFlags;
            g.m_ativo = de.m_ativo;
            g.m_transform.CopiarLocal(de.m_transform);
            if (pai != null) { g.m_transform.m_parent = pai; pai.m_filhos.Add(g.m_transform); }
            mapa[de] = g;
            mapa[de.m_transform] = g.m_transform;
            novos.Add(g);
            foreach (Component c in de.m_componentes)
            {
                if (c.m_destruido || c is Transform) continue;
                Component n = (Component)Ciclo.Criar(c.GetType());
                n.m_gameObject = g;
                n.hideFlags = c.hideFlags;
                if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
                g.m_componentes.Add(n);
                mapa[c] = n;
                pares.Add((c, n));
            }
            foreach (Transform f in de.m_transform.m_filhos)
                if (!f.m_destruido) CriarObjeto(f.m_gameObject, g.m_transform, mapa, pares, novos);
            return g;
        }

        private static bool DoMotor(Type t) => t.Namespace != null && (t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal) || t.Namespace.StartsWith("TMPro", StringComparison.Ordinal));

        private static readonly object Pular = new();

        // Copies the fields Unity would serialize (engine types: all their data), remapping references into the clone.
        internal static void CopiarCampos(object de, object para, Dictionary<Object, Object> mapa, int profundidade = 0)
        {
            for (Type t = de.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && !typeof(Transform).IsAssignableFrom(t); t = t.BaseType)
            {
                bool motor = DoMotor(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!motor && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object v = Converter(f.GetValue(de), mapa, profundidade, motor);
                    if (!ReferenceEquals(v, Pular)) f.SetValue(para, v);
                }
            }
        }

        private static object Converter(object v, Dictionary<Object, Object> mapa, int profundidade, bool motor)
        {
            if (v == null) return null;
            if (v is Object o) return mapa.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (profundidade > 10) return Pular;
            if (t.IsValueType)
            {
                if (DoMotor(t)) return v;
                object copia = v;
                CopiarCampos(v, copia, mapa, profundidade + 1);
                return copia;
            }
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = Converter(a.GetValue(i), mapa, profundidade + 1, motor);
                    n.SetValue(ReferenceEquals(e, Pular) ? null : e, i);
                }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v)
                {
                    object e = Converter(x, mapa, profundidade + 1, motor);
                    n.Add(ReferenceEquals(e, Pular) ? null : e);
                }
                return n;
            }
            // A Dictionary field on a script that is not an engine type ends up with the same
            // reference as the original, because it falls through to the final return. Unity does
            // not serialize dictionaries, so there the clone keeps the value from its own field
            // initializer.
            if (motor && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary n = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry x in (IDictionary)v)
                {
                    object e = Converter(x.Value, mapa, profundidade + 1, motor);
                    n[x.Key] = ReferenceEquals(e, Pular) ? null : e;
                }
                return n;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object n = Activator.CreateInstance(t, true);
                CopiarCampos(v, n, mapa, profundidade + 1);
                return n;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable))
            {
                object n = RuntimeHelpers.GetUninitializedObject(t);
                CopiarCampos(v, n, mapa, profundidade + 1);
                return n;
            }
            // Not a serializable value: engine data keeps its own, other classes share the reference.
            return v;
        }
    }

    internal static class Corrotinas
    {
        internal sealed class Rotina
        {
            public MonoBehaviour dono;
            public readonly Stack<IEnumerator> pilha = new();
            public IEnumerator raiz;
            public object espera;
            public float ate = float.NegativeInfinity;
            public bool tempoReal;
            public int quadro;
            public bool fim;
        }

        private sealed class Agendamento
        {
            public MonoBehaviour dono;
            public string nome;
            public float quando;
            public float repetir;
        }

        private static readonly List<Rotina> s_rotinas = new();
        private static readonly List<Agendamento> s_agenda = new();

        internal static Coroutine Iniciar(MonoBehaviour mb, IEnumerator e)
        {
            if (e == null) throw new ArgumentNullException("routine");
            Rotina r = new() { dono = mb, raiz = e };
            r.pilha.Push(e);
            Coroutine c = new(r);
            if (!mb.m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                r.fim = true;
                return c;
            }
            s_rotinas.Add(r);
            Avancar(r);
            return c;
        }

        private static void Avancar(Rotina r)
        {
            while (!r.fim)
            {
                if (r.pilha.Count == 0) { r.fim = true; break; }
                IEnumerator topo = r.pilha.Peek();
                bool seguiu;
                try { seguiu = topo.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); r.fim = true; break; }
                if (!seguiu) { r.pilha.Pop(); continue; }
                object y = topo.Current;
                r.espera = null;
                r.ate = float.NegativeInfinity;
                r.quadro = Time.frameCount;
                switch (y)
                {
                    case WaitForSeconds w: r.ate = Time.time + w.m_Seconds; r.tempoReal = false; return;
                    case Coroutine c: r.espera = c; return;
                    case CustomYieldInstruction ci: r.espera = ci; return;
                    case IEnumerator sub: r.pilha.Push(sub); continue;
                    // Any other yielded value waits until a later frame's Rodar. In Unity,
                    // WaitForEndOfFrame resumes at the end of the same frame, and
                    // WaitForFixedUpdate resumes after the next FixedUpdate.
                    default: return;
                }
            }
            s_rotinas.Remove(r);
        }

        private static bool Pronta(Rotina r)
        {
            if (r.espera is Coroutine c) return c.m_rotina.fim;
            if (r.espera is CustomYieldInstruction ci) return !ci.keepWaiting;
            if (r.ate > float.NegativeInfinity) return Time.time >= r.ate - 1e-5f;
            return Time.frameCount > r.quadro;
        }

        internal static void Rodar()
        {
            foreach (Rotina r in s_rotinas.ToArray())
            {
                if (r.fim) { s_rotinas.Remove(r); continue; }
                if (!Object.Vivo(r.dono) || !r.dono.m_gameObject.activeInHierarchy) { r.fim = true; s_rotinas.Remove(r); continue; }
                if (Pronta(r)) Avancar(r);
            }
            foreach (Agendamento a in s_agenda.ToArray())
            {
                if (!s_agenda.Contains(a)) continue;
                if (!Object.Vivo(a.dono)) { s_agenda.Remove(a); continue; }
                if (Time.time + 1e-5f < a.quando) continue;
                if (a.repetir > 0f) a.quando += a.repetir; else s_agenda.Remove(a);
                MethodInfo m = Ciclo.Metodo(a.dono.GetType(), a.nome);
                // A scheduled name that matches no parameterless method is skipped silently here.
                // Unity logs an error saying the method couldn't be called.
                if (m != null) Ciclo.Invocar(a.dono, m, null);
            }
        }

        internal static void PararTodas(MonoBehaviour mb)
        {
            foreach (Rotina r in s_rotinas.ToArray())
                if (ReferenceEquals(r.dono, mb)) { r.fim = true; s_rotinas.Remove(r); }
        }

        internal static void Cancelar(MonoBehaviour mb, string nome) => s_agenda.RemoveAll(a => ReferenceEquals(a.dono, mb) && (nome == null || a.nome == nome));
    }
}
