// Stand-in for BepInEx (the plug-in loader): the plug-in base class, its attributes, the paths
// and a chain-loader that creates a plug-in so that its Awake runs.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public partial class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out System.Version v) ? v : null;
        }

        public string GUID { get; protected set; }
        public string Name { get; protected set; }
        public System.Version Version { get; protected set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; protected set; }
    }

    public static partial class Paths
    {
        /// <summary>The folder of the .cfg files (stand-in: settable, the start points it at a folder).</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException($"{GetType().FullName} has no [BepInPlugin] attribute.");
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public ConfigFile Config { get; }

        public ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        /// <summary>The GameObject that carries every loaded plug-in, as BepInEx's manager object does.</summary>
        public static GameObject ManagerObject { get; private set; }

        /// <summary>Stand-in only: creates the plug-in as a component of the manager object, so its Awake runs.</summary>
        public static T Carregar<T>() where T : BaseUnityPlugin
        {
            if (ManagerObject == null) ManagerObject = new GameObject("BepInEx_Manager");
            return ManagerObject.AddComponent<T>();
        }
    }
}
