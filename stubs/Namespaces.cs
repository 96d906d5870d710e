// A stand-in of the CAD host: namespaces that the add-in imports but takes nothing from. A namespace
// reaches another assembly only through a type, so each holds an internal marker.
namespace Autodesk.Aec.Geometry
{
    internal static class NamespaceMarker
    {
    }
}

namespace AecBase
{
    internal static class NamespaceMarker
    {
    }
}
