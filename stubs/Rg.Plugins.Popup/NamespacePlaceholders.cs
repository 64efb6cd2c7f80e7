// Stand-in for Rg.Plugins.Popup namespaces that the app imports but takes no type from; each
// holds one empty type so the using directive compiles.
namespace Rg.Plugins.Popup.Extensions
{
    public static class NamespacePlaceholder
    {
    }
}

namespace Rg.Plugins.Popup.Converters.TypeConverters
{
    public static class NamespacePlaceholder
    {
    }
}
