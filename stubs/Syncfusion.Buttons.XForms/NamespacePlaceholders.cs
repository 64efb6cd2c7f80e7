// Stand-ins for the Syncfusion.XForms.Border (SfBorder) and Syncfusion.XForms.EffectsView
// (SfEffectsView) namespaces: the app imports both and uses no type from them, so each holds only
// a placeholder that lets the using directive resolve.
namespace Syncfusion.XForms.Border
{
    public static class NamespacePlaceholder
    {
    }
}

namespace Syncfusion.XForms.EffectsView
{
    public static class NamespacePlaceholder
    {
    }
}
