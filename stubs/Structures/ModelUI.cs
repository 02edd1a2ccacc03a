// Stand-in for the host program's model user-interface namespace: src/ imports it, but none of the calls reaches a member of it.
namespace Tekla.Structures.Model.UI
{
    /// <summary>Not part of the host's API: only makes the namespace exist for the files that import it.</summary>
    internal static class NamespaceMarker
    {
    }
}
