// Stand-ins for namespaces that src/ names in `using` lines but calls nothing from.
namespace UnityStandardAssets.Characters.FirstPerson
{
    internal static class NamespaceMarker
    {
    }
}

namespace Security
{
    internal static class NamespaceMarker
    {
    }
}

namespace Stores
{
    internal static class NamespaceMarker
    {
    }
}
