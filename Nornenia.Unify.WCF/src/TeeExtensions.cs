using System;

namespace Nornenia.Unify.WCF
{
    // value.Tee(action): runs the action on the value (e.g. a log line) and passes the value on
    // (UnifyWcf.DocTemplate_CreateOrGet).
    internal static class TeeExtensions
    {
        public static T Tee<T>(this T value, Action<T> action)
        {
            action?.Invoke(value);
            return value;
        }
    }
}
