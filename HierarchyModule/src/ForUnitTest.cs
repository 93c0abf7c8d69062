using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace HierarchyModule
{
    /// <summary>
    /// Names of the calling code, for logger names and timing logs.
    /// </summary>
    internal static partial class ForUnitTest
    {
        /// <summary>
        /// "Type.Method" of the caller (e.g. "HierarchyModule.DataAccess.GetHierarchies"); in a static
        /// initializer the method part is ".cctor".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetMethodName()
        {
            MethodBase method = new StackFrame(1, false).GetMethod();
            if (method == null)
                return string.Empty;
            return method.DeclaringType == null ? method.Name : method.DeclaringType.FullName + "." + method.Name;
        }
    }
}
