// Stand-in for the game's network layer (ZDOID, ZDO, ZDOVars, ZNetView, ZRoutedRpc, ZNet) and the
// string hash extension: a single-player host where every object is owned here, ZDOs keep their
// values in memory and RPCs call the registered handlers on this machine.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public static partial class StringExtensionMethods
{
    // A hash that is the same on every run (FNV-1a over the UTF-16 characters).
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str)
            {
                hash ^= c;
                hash *= 16777619;
            }
            return (int)hash;
        }
    }
}

public partial struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);

    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool IsNone() => UserID == 0L && ID == 0u;

    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ ID.GetHashCode();
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

// The names of the ZDO values the game and the mod share.
public static partial class ZDOVars
{
    public static readonly int s_attackers = "attackers".GetStableHashCode();
    public static readonly int s_follow = "follow".GetStableHashCode();
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_maxHealth = "max_health".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_dead = "dead".GetStableHashCode();
}

// The shared state of one networked object: typed values by hashed key.
public partial class ZDO
{
    private static uint s_nextId = 1;

    public ZDOID m_uid;
    public int m_prefab;
    public Vector3 m_position;
    public readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public ZDO()
    {
        m_uid = new ZDOID(ZNet.GetUID(), s_nextId++);
    }

    public bool IsValid() => !m_uid.IsNone();

    public void Set(int hash, int value, bool okForNotOwner = false) => m_values[hash] = value;
    public void Set(int hash, long value) => m_values[hash] = value;
    public void Set(int hash, float value) => m_values[hash] = value;
    public void Set(int hash, bool value) => m_values[hash] = value ? 1 : 0;
    public void Set(int hash, string value) => m_values[hash] = value;
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);

    public int GetInt(int hash, int defaultValue = 0) =>
        m_values.TryGetValue(hash, out object v) && v is int i ? i : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) =>
        m_values.TryGetValue(hash, out object v) ? v switch { long l => l, int i => i, _ => defaultValue } : defaultValue;
    public float GetFloat(int hash, float defaultValue = 0f) =>
        m_values.TryGetValue(hash, out object v) && v is float f ? f : defaultValue;
    public bool GetBool(int hash, bool defaultValue = false) =>
        m_values.TryGetValue(hash, out object v) && v is int i ? i != 0 : defaultValue;
    public string GetString(int hash, string defaultValue = "") =>
        m_values.TryGetValue(hash, out object v) && v is string s ? s : defaultValue;

    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
}

// The network face of a game object: its ZDO and its own RPCs.
public partial class ZNetView : MonoBehaviour
{
    // While true, new views get no ZDO (the game uses it to build prefab copies that stay local).
    public static bool m_forceDisableInit;

    // Every live view by its ZDO id, so that a ZDOID finds its object.
    public static readonly Dictionary<ZDOID, ZNetView> s_views = new Dictionary<ZDOID, ZNetView>();

    public ZDO m_zdo;
    public readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    public void Awake()
    {
        if (m_forceDisableInit) return;
        m_zdo = new ZDO { m_prefab = Utils.GetPrefabName(gameObject).GetStableHashCode(), m_position = transform.position };
        s_views[m_zdo.m_uid] = this;
    }

    public void OnDestroy()
    {
        if (m_zdo != null) s_views.Remove(m_zdo.m_uid);
        m_zdo = null;
    }

    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(0L, method, parameters);

    // This machine owns everything, so the call runs here.
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method, out Delegate f)) ZRoutedRpc.Chamar(f, parameters);
    }

    public static ZNetView Achar(ZDOID id)
    {
        // Unity's == also catches views whose object is already destroyed.
        return s_views.TryGetValue(id, out ZNetView view) && view != null ? view : null;
    }
}

// Routed RPCs: a name, a handler taking the sender's id first, calls that run on this machine.
public partial class ZRoutedRpc
{
    public const long Everybody = 0L;

    public static ZRoutedRpc s_instance;
    public static ZRoutedRpc instance => s_instance;

    public readonly Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public ZRoutedRpc(bool server)
    {
        s_instance = this;
    }

    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) => m_functions[name.GetStableHashCode()] = f;

    // Everybody (0) and this machine's own id reach the handler here; no other peer exists.
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (targetPeerID != Everybody && targetPeerID != ZNet.GetUID()) return;
        if (m_functions.TryGetValue(methodName.GetStableHashCode(), out Delegate f)) Chamar(f, parameters);
    }

    // Calls a handler with this machine as the sender.
    public static void Chamar(Delegate f, object[] parameters)
    {
        var args = new object[(parameters?.Length ?? 0) + 1];
        args[0] = ZNet.GetUID();
        parameters?.CopyTo(args, 1);
        try
        {
            f.DynamicInvoke(args);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}

// The network: this machine is the host and the only peer.
public partial class ZNet : MonoBehaviour
{
    public static ZNet m_instance;
    public static ZNet instance => m_instance;

    public const long LocalUID = 1L;

    public partial class PlayerInfo
    {
        public string m_name;
        public string m_host;
        public ZDOID m_characterID;
        public bool m_publicPosition;
        public Vector3 m_position;
    }

    public DateTime m_inicio = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public void Awake()
    {
        m_instance = this;
        if (ZRoutedRpc.instance == null) new ZRoutedRpc(true);
    }

    public static long GetUID() => LocalUID;

    public ZDOID LocalPlayerCharacterID =>
        Player.m_localPlayer != null ? Player.m_localPlayer.GetZDOID() : ZDOID.None;

    public List<PlayerInfo> GetPlayerList()
    {
        var list = new List<PlayerInfo>();
        foreach (Player player in Player.GetAllPlayers())
        {
            list.Add(new PlayerInfo
            {
                m_name = player.GetPlayerName(),
                m_host = "",
                m_characterID = player.GetZDOID(),
                m_publicPosition = true,
                m_position = player.transform.position,
            });
        }
        return list;
    }

    // The network time follows the game clock.
    public DateTime GetTime() => m_inicio.AddSeconds(Time.time);
}
