/*
 * A serializable NorneniaException subtype with five constructors, each of which only forwards its
 * arguments to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
  [Serializable]
    public class NotDefResultFormatForRepItemException : NorneniaException
  {
    public NotDefResultFormatForRepItemException()
    {}

    public NotDefResultFormatForRepItemException(string msg) : base(msg)
    {}

    /// <summary>
    /// This keeps the underlying exception attached to the message.
    /// </summary>
    public NotDefResultFormatForRepItemException(string msg, Exception inner) : base(msg, inner)
    {}
    
    public NotDefResultFormatForRepItemException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
    
    /// <summary>
    /// Because of params, callers may list the values directly after the source.
    /// </summary>
    public NotDefResultFormatForRepItemException(object source, params object[] args) : base (source, args) {}

  }
}
