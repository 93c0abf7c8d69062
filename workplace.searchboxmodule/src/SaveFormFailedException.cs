/*
 * A serializable NorneniaException subtype that can be created empty, from serialized data, or
 * around a causing exception.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
  [Serializable]
    public class SaveFormFailedException : NorneniaException
  {
    public SaveFormFailedException()
    {}

    public SaveFormFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}

    /// <summary>
    /// This wraps only the inner exception, with no message given here.
    /// </summary>
    public SaveFormFailedException(Exception innerException) : base(innerException)
    {}

  }
}
