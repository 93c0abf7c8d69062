using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Nornenia.Unify.WCF
{
    // Log helpers of the Unify service. Inside namespace Nornenia.Unify.WCF the name
    // 'Extensions' is this class (a file's alias to Nornenia.Unify.Common.Extensions is not reached).
    public static partial class Extensions
    {
        /// <summary>
        /// Multi-line form of a value for debug logs (UnifyWcf.GetDocumentLocks; see Nornenia.Unify.Common.Extensions.ToPrettyStringEx).
        /// Plain static, not an extension: x.ToPrettyStringEx() stays Nornenia.Unify.Common.Extensions' one.
        /// </summary>
        public static string ToPrettyStringEx(object value)
        {
            return Nornenia.Unify.Common.Extensions.ToPrettyStringEx(value);
        }

        /// <summary>
        /// The class whose code asks (SearchManager.CategoryResolver logs Extensions.Type.FullName on entry): the first type on
        /// the call stack that is neither this class nor compiler-generated (lambdas' closure classes give their
        /// enclosing class).
        /// </summary>
        public static System.Type Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                StackFrame[] frames = new StackTrace(1, false).GetFrames() ?? new StackFrame[0];
                foreach (StackFrame frame in frames)
                {
                    System.Type type = frame.GetMethod()?.DeclaringType;
                    while (type != null && (type.Name.StartsWith("<") || type.IsDefined(typeof(CompilerGeneratedAttribute), false)))
                    {
                        type = type.DeclaringType;
                    }
                    if (type != null && type != typeof(Extensions))
                    {
                        return type;
                    }
                }
                return typeof(Extensions);
            }
        }
    }
}
