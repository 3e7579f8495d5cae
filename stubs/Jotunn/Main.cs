// Stand-in for Jotunn (the modding library): its plug-in id, the network compatibility attribute
// and the namespaces that the mod imports.
using System;

namespace Jotunn
{
    public static partial class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        NotEnforced,
        VersionCheckOnly,
        EveryoneMustHaveMod,
        ClientMustHaveMod,
        ServerMustHaveMod,
        OnlySyncWhenInstalled,
    }

    public enum VersionStrictness
    {
        None,
        Major,
        Minor,
        Patch,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public partial class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }

        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }
}

namespace Jotunn.Configs
{
    /// <summary>Jotunn's item settings; the mod imports the namespace and builds its items by cloning instead.</summary>
    public partial class ItemConfig
    {
    }
}

namespace Jotunn.Extensions
{
    /// <summary>Jotunn's extension methods; the mod imports the namespace and calls none of them.</summary>
    public static partial class GameObjectExtension
    {
    }
}
