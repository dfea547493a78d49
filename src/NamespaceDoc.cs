using System.Runtime.CompilerServices;

namespace Norrovia.DataProcessing
{
    /// <summary>
    /// The namespaces provides classes for consent management.
    /// </summary>
    [CompilerGenerated]
    class NamespaceDoc
    {
    }
}
