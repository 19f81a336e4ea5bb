/*
 * Defines a base class with one public static flag, _Needs_Context, which starts as true.
 */
namespace msclr.interop
{
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.Versioning;
    using System.Security.Principal;

    internal class context_node_base
    {
        public static bool _Needs_Context = true;
    }
}
