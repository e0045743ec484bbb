// Stand-in for the Outlook extension's import namespace (PELDEBEX.Extension.Outlook.Import; the extension is
// absent): ImportParam imports the namespace but uses none of its types, so it only has to exist.
namespace PELDEBEX.Extension.Outlook.Import
{
    internal static class NamespaceMarker
    {
    }
}
