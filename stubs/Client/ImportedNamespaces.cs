// Stand-in for client namespaces that module files import but take nothing from (the namespaces are
// absent, and a using directive needs its namespace to exist): one empty internal marker each.
namespace PELDEBEX.Client.PropertyEditor
{
    internal static class ImportedNamespace
    {
    }
}

namespace PELDEBEX.Client.Log
{
    internal static class ImportedNamespace
    {
    }
}

namespace PELDEBEX.Client.Utils.DependencyInjection
{
    internal static class ImportedNamespace
    {
    }
}

namespace PELDEBEX.Client.Framework.Utility
{
    internal static class ImportedNamespace
    {
    }
}

namespace PELDEBEX.Client.Framework.Element
{
    internal static class ImportedNamespace
    {
    }
}

namespace PELDEBEX.Client.Contact.Interface
{
    internal static class ImportedNamespace
    {
    }
}
