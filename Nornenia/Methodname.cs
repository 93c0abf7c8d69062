using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Nornenia
{
    /// <summary>
    /// Builds the log format of a method call, "[prefix]Type.Method(p1={0}, p2={1}, ...)", for
    /// <c>log.DebugFormat(Methodname.Create(prefix, typeName), arg1, arg2, ...)</c>: the method is the caller
    /// and its parameters give the placeholders. Written from the callers in the doc desk module.
    /// </summary>
    public static partial class Methodname
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Create(string prefix, string typeName)
        {
            MethodBase method = new StackFrame(1, false).GetMethod();
            string name = method == null ? "?" : method.Name;
            ParameterInfo[] parameters = method == null ? new ParameterInfo[0] : method.GetParameters();
            string args = string.Join(", ", parameters.Select((p, i) => p.Name + "={" + i + "}"));
            return (prefix ?? string.Empty) + typeName + "." + name + "(" + args + ")";
        }
    }
}
