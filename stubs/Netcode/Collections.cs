// Stand-in for the collections package's namespace (Unity.Collections): the game imports it but
// uses none of its types, so it only has to exist.
namespace Unity.Collections
{
    /// <summary>Placeholder so the namespace exists.</summary>
    internal static class CollectionsPlaceholder
    {
    }
}
