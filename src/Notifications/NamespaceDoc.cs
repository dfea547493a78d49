using System.Runtime.CompilerServices;

namespace Norrovia.DataProcessing.Notifications
{
    /// <exclude/>
    [CompilerGenerated]
    internal class NamespaceDoc { }
}
