/*
 * Declares two internal marker attributes: an embedded marker, and a module attribute that holds
 * an integer ref-safety rules version.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute { }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed partial class RefSafetyRulesAttribute : System.Attribute
    {
        public readonly int Version;
        public RefSafetyRulesAttribute(int version) { Version = version; }
    }
}
