using System;
using System.Collections.Generic;

namespace Nornenia.Utils
{
    /// <summary>
    /// A list that owns its items: Dispose disposes every item (last added first) and empties the
    /// list, so streams opened one by one can be kept open until a whole operation is done.
    /// </summary>
    public partial class DisposableList<T> : List<T>, IDisposable where T : IDisposable
    {
        public void Dispose()
        {
            List<Exception> errors = null;
            for (int i = Count - 1; i >= 0; i--)
            {
                try
                {
                    this[i]?.Dispose();
                }
                catch (Exception ex)
                {
                    (errors ?? (errors = new List<Exception>())).Add(ex);
                }
            }
            Clear();
            if (errors != null)
            {
                throw new AggregateException(errors);
            }
        }
    }
}
